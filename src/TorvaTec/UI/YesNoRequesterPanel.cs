using System;
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
    /// <summary>
    /// A question with a Yes and a No button. Either button closes the requester, then runs its
    /// action; a null action only closes it.
    /// </summary>
    public class YesNoRequesterPanel : MonoBehaviour
    {
        public TextMeshProUGUI Text;

        private Action m_yes;
        private Action m_no;

        public void Show(string _text, Action _yes, Action _no)
        {
            Text.text = _text;
            m_yes = _yes;
            m_no = _no;
            gameObject.SetActive(true);
        }

        public void OnYes()
        {
            Close(m_yes);
        }

        public void OnNo()
        {
            Close(m_no);
        }

        private void Close(Action _action)
        {
            gameObject.SetActive(false);
            m_yes = null;
            m_no = null;

            if (_action != null)
            {
                _action();
            }
        }
    }
}
