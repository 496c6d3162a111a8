/*
 * Plays a scripted dialog as a series of lines. Each line can show up to two commander portraits
 * and a text box on the speaking side. Init stores the data and, after a half-second unscaled
 * delay, shows the first line. From then on each tap goes through AdvanceDialog. A line's text box
 * appears only through the speaking commander's ShowCommander callback, and RevealText shows the
 * text one character at a time before advancing m_currentLineIndex. A tap either finishes the
 * current reveal or shows the next line. Once the index passes the last line, a tap slides
 * everything out and invokes the done callback half a second later.
 */
using System;
using DarkTonic.MasterAudio;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using TorvaTec.Story;
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
    public class DialogPanel : MonoBehaviour
    {
        public bool DialogActive { get; set; }

        public GameObject[] Commanders;
        public GameObject TextBoxLeft;
        public GameObject TextBoxRight;
        public TextMeshProUGUI TextFieldLeft;
        public TextMeshProUGUI TextFieldRight;
        public TextMeshProUGUI CommanderNameLeft;
        public TextMeshProUGUI CommanderNameRight;

        /// <summary>
        /// Local positions for the portraits: resting, speaking (same x with z at -150), and a
        /// start position farther out that they slide in from and back out to.
        /// </summary>
        private readonly Vector3 m_commanderLeftPos = new Vector3(-150, 0, 0);
        private readonly Vector3 m_commanderRightPos = new Vector3(400, 0, 0);
        private readonly Vector3 m_commanderLeftSpeakingPos = new Vector3(-150, 0, -150);
        private readonly Vector3 m_commanderRightSpeakingPos = new Vector3(400, 0, -150);
        private readonly Vector3 m_commanderStartLeftPos = new Vector3(-850, 0, 0);
        private readonly Vector3 m_commanderStartRightPos = new Vector3(1100, 0, 0);

        /// <summary>
        /// Rest positions for the text boxes and start positions farther out; a box slides between
        /// the two when shown or hidden.
        /// </summary>
        private readonly Vector3 m_textBoxRightPos = new Vector3(100, -200, 0);
        private readonly Vector3 m_textBoxStartRightPos = new Vector3(1000, -200, 0);
        private readonly Vector3 m_textBoxLeftPos = new Vector3(-100, -200, 0);
        private readonly Vector3 m_textBoxStartLeftPos = new Vector3(-1000, -200, 0);

        private readonly string[] m_commanderNames = { "Parmek Padan", "K-R51", "Biala Harik", "Sion Tetsu" };

        /// <summary>
        /// TextMeshPro rich-text color tags, matched by index to m_commanderNames, so a line's
        /// commander index selects both the tag and the name.
        /// </summary>
        private readonly string[] m_commanderColors =
        {
            "<color=#4694E1FF>",
            "<color=#D0323AFF>",
            "<color=#F6C833FF>",
            "<color=#879827FF>"
        };

        private GameObject m_commanderLeft;
        private GameObject m_commanderRight;
        /// <summary>
        /// m_currentLine is the line on screen, while m_currentLineIndex is the next line to show.
        /// The index advances only after a line's text has finished revealing or was found empty.
        /// </summary>
        private DialogData.DialogLine m_currentLine;
        private int m_currentLineIndex;
        /// <summary>
        /// Text field whose reveal is running or last ran; AdvanceDialog reads it to decide whether
        /// a tap should finish the reveal.
        /// </summary>
        private TextMeshProUGUI m_currentTextFieldToPrint;
        private Action m_dialogDoneCallback;
        private DialogData m_dialogData;
        /// <summary>
        /// Kept so AdvanceDialog can ignore taps during the opening delay and during the closing
        /// delay.
        /// </summary>
        private Tween m_beginDialog;
        private Tween m_endDialog;

        public void Init(DialogData _dialogData, Action _dialogDoneCallback)
        {
            // An empty dialog returns at once: there is no tap subscription, and the done callback
            // is never invoked.
            if (_dialogData.DialogLines.Count == 0)
            {
                return;
            }

            DialogActive = true;
            m_currentLineIndex = 0;
            m_dialogData = _dialogData;
            m_currentLine = _dialogData.DialogLines[m_currentLineIndex];
            m_dialogDoneCallback = _dialogDoneCallback;
            // The true argument makes the delay ignore Time.timeScale.
            m_beginDialog = DOVirtual.DelayedCall(.5f, ShowDialogLine, true);
            EasyTouch.On_SimpleTap += OnSimpleTap;
        }

        public void AdvanceDialog()
        {
            if (m_beginDialog.IsPlaying())
            {
                return;
            }

            if (m_currentLineIndex >= m_dialogData.DialogLines.Count)
            {
                // Without this check, a second tap during the closing delay would hide again and
                // queue the callback twice.
                if (m_endDialog != null && m_endDialog.IsPlaying())
                {
                    return;
                }

                HideSide(true);
                HideSide(false);
                EasyTouch.On_SimpleTap -= OnSimpleTap;
                DialogActive = false;
                m_endDialog = DOVirtual.DelayedCall(.5f, m_dialogDoneCallback.Invoke, true);
                return;
            }

            // A tap during a reveal shows the whole text at once. RevealText then leaves its loop
            // at its next check and advances the index, so the following tap shows the next line.
            if (m_currentTextFieldToPrint != null &&
                m_currentTextFieldToPrint.maxVisibleCharacters < m_currentTextFieldToPrint.text.Length)
            {
                m_currentTextFieldToPrint.maxVisibleCharacters = m_currentTextFieldToPrint.text.Length;
                return;
            }

            // Until the index moves on, the line at the index is still the current one. So a tap
            // during the text box's slide-in, or before a reveal starts, shows nothing new.
            var newLine = m_dialogData.DialogLines[m_currentLineIndex];
            if (m_currentLine != newLine)
            {
                m_currentLine = newLine;
                ShowDialogLine();
            }
        }

        private void OnSimpleTap(Gesture _gesture)
        {
            AdvanceDialog();
        }

        private void OnDisable()
        {
            // A dialog cut off by closing its panel takes no more taps; Init subscribes again.
            EasyTouch.On_SimpleTap -= OnSimpleTap;
        }

        private void ShowDialogLine()
        {
            // Commander1 fills the left slot and Commander2 the right, and a negative index
            // empties that slot. Commander1 speaks when SideLeft is true and Commander2 otherwise;
            // only the speaker passes on the ShowTextBox callback.
            if (m_currentLine.Commander1 >= 0)
            {
                ShowCommander(Commanders[m_currentLine.Commander1], true, m_currentLine.SideLeft, ShowTextBox);
            }
            else
            {
                HideSide(true);
            }

            if (m_currentLine.Commander2 >= 0)
            {
                ShowCommander(Commanders[m_currentLine.Commander2], false, !m_currentLine.SideLeft, ShowTextBox);
            }
            else
            {
                HideSide(false);
            }
        }

        private void HideSide(bool _left)
        {
            // Each side's text box and portrait slide out over half a second and are deactivated
            // when their tween completes. The transition sound plays once, and only if something
            // on that side was visible.
            var hideStuff = false;

            var textBox = _left ? TextBoxLeft : TextBoxRight;

            if (textBox.activeSelf)
            {
                textBox.transform.DOLocalMove(_left ? m_textBoxStartLeftPos : m_textBoxStartRightPos, .5f)
                    .OnComplete(() => { textBox.SetActive(false); });
                hideStuff = true;
            }

            var commander = _left ? m_commanderLeft : m_commanderRight;

            // The slot fields stay null until ShowCommander first fills that side.
            if (commander != null && commander.activeSelf)
            {
                commander.transform
                    .DOLocalMove(_left ? m_commanderStartLeftPos : m_commanderStartRightPos, .5f)
                    .OnComplete(() => { commander.SetActive(false); });

                hideStuff = true;
            }

            if (hideStuff)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_burst");
            }
        }

        private void Update()
        {
            // While the game state is playing, the main camera's GameCamera zoom runs every frame,
            // including while a dialog is shown.
            if (Game.Instance.GameFsm.GetState() == Game.STATE_PLAYING)
            {
                Camera.main.GetComponent<GameCamera>().Zoom();
            }
        }

        private void ShowTextBox()
        {
            // A line without text hides both boxes and advances the index at once, so the next tap
            // moves on without a reveal.
            if (m_currentLine.Text == string.Empty)
            {
                TextBoxLeft.SetActive(false);
                TextBoxRight.SetActive(false);
                ++m_currentLineIndex;
                return;
            }

            var textBox = m_currentLine.SideLeft ? TextBoxLeft : TextBoxRight;
            var commanderName = m_currentLine.SideLeft ? CommanderNameLeft : CommanderNameRight;

            var commander1 = m_currentLine.Commander1;
            var commander2 = m_currentLine.Commander2;
            // The name comes from Commander1 on the left and Commander2 on the right, so that
            // index must be valid in both four-entry arrays.
            commanderName.text = m_currentLine.SideLeft ? m_commanderColors[commander1] + m_commanderNames[commander1]
                                                        : m_commanderColors[commander2] + m_commanderNames[commander2];

            var textField = m_currentLine.SideLeft ? TextFieldLeft : TextFieldRight;
            // Clearing the field first keeps the previous line's text out of the box until the new
            // reveal starts.
            textField.text = string.Empty;
            // A hidden box slides and fades in over 0.5 s, and printing waits 0.75 s so the reveal
            // starts once the box is in place. A box already on screen prints at once.
            if (!textBox.activeSelf)
            {
                textBox.SetActive(true);
                textBox.transform.rectTransform().anchoredPosition = m_currentLine.SideLeft ? m_textBoxStartLeftPos : m_textBoxStartRightPos;
                textBox.transform.DOLocalMove(m_currentLine.SideLeft ? m_textBoxLeftPos : m_textBoxRightPos, .5f);
                textBox.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
                DOVirtual.DelayedCall(.75f, () => { PrintText(textField, m_currentLine.Text); }, true);
            }
            else
            {
                PrintText(textField, m_currentLine.Text);
            }
        }

        private void ShowCommander(GameObject _commander, bool _left, bool _speaking, Action _callback)
        {
            // A different commander taking this side replaces the one shown there, unless that
            // one has just moved to the other side.
            var previous = _left ? m_commanderLeft : m_commanderRight;
            if (previous != null && previous != _commander && previous != (_left ? m_commanderRight : m_commanderLeft))
            {
                previous.SetActive(false);
            }

            if (_left)
            {
                m_commanderLeft = _commander;
            }
            else
            {
                m_commanderRight = _commander;
            }

            // A portrait that is already visible calls back at once if it speaks. A hidden one
            // slides in from its start position and calls back on arrival. A visible non-speaker
            // calls nothing.
            if (_commander.activeSelf && _speaking)
            {
                _callback();
            }
            else if (!_commander.activeSelf)
            {
                MasterAudio.PlaySoundAndForget("ui_transition_subtle");
                _commander.SetActive(true);
                _commander.transform.localPosition = _left ? m_commanderStartLeftPos : m_commanderStartRightPos;
                _commander.transform
                    .DOLocalMove(_left ? m_commanderLeftPos : m_commanderRightPos, .5f)
                    .OnComplete(() =>
                    {
                        if (_speaking)
                        {
                            _callback();
                        }
                    });
            }

            // In every case the portrait then moves, after half a second, to its speaking or
            // resting position. Example: Commander1 = 2 with SideLeft true puts Commanders[2] on
            // the left, slides it from x -850 to -150, shows the text box, then moves it to z
            // -150.
            var targetPos = _speaking ? _left ? m_commanderLeftSpeakingPos : m_commanderRightSpeakingPos : _left ? m_commanderLeftPos : m_commanderRightPos;
            _commander.transform.DOLocalMove(targetPos, .5f).SetDelay(.5f);
        }

        private void PrintText(TextMeshProUGUI _textField, string _text)
        {
            // The full text is set while zero characters are visible, so RevealText and
            // AdvanceDialog both compare against the full length.
            m_currentTextFieldToPrint = _textField;
            m_currentTextFieldToPrint.text = _text;
            m_currentTextFieldToPrint.maxVisibleCharacters = 0;
            StartCoroutine(RevealText());
        }

        private System.Collections.IEnumerator RevealText()
        {
            // The text sound plays while characters appear and is stopped once the loop ends,
            // whether the reveal timed out or was finished by a tap.
            var textAppearSfx = MasterAudio.PlaySound("ui_text");
            while (m_currentTextFieldToPrint.maxVisibleCharacters < m_currentTextFieldToPrint.text.Length)
            {
                m_currentTextFieldToPrint.maxVisibleCharacters++;
                // One character appears every 0.05 seconds, so a 40-character line takes about two
                // seconds.
                yield return new WaitForSeconds(0.05f);
            }

            if (textAppearSfx != null)
            {
                textAppearSfx.ActingVariation.Stop(false);
            }

            ++m_currentLineIndex;
        }
    }
}
