/*
 * Holds one player's identity, colour, city count and elimination flag, and runs a card cooldown.
 * UseCard starts a CARD_COOLDOWN_TIME countdown, Update lowers it each frame while the game is
 * playing, and IsAllowedToUseCard reports when it has run out. SetId must be called after
 * creation, because the player's type comes only from its id.
 */
using GarneRa.fsm;
using UnityEngine;

namespace TorvaTec
{
    public class PlayerData : MonoBehaviour
    {
        public enum TypeEnum
        {
            NEUTRAL  = 0,
            HUMAN    = 1,
            AI       = 2
        }

        /// <summary>
        /// Seconds counted down in Update after each card use. The timer only runs while the game
        /// is playing, so a pause lengthens the wait.
        /// </summary>
        public const float              CARD_COOLDOWN_TIME  = 10f;  // time until player is allowed to consume a card.
        public const int                NEUTRAL_PLAYER_ID   = 0;    // player id of neutral player
        public const int                HUMAN_PLAYER_ID     = 1;    // player id of human player
        public Color                    Color;                      // player color
        public string                   Name;                       // player name
        public int                      Id                  { get; private set; }
        public TypeEnum                 Type                { get; private set; }
        public bool                     IsHuman()           { return Type == TypeEnum.HUMAN; }
        public bool                     IsNeutral()         { return Type == TypeEnum.NEUTRAL; }
        public bool                     IsAi()              { return Type == TypeEnum.AI; }
        /// <summary>
        /// Written by Playfield.AllCitiesConquered, which sets it to zero and recounts it on every
        /// status check.
        /// </summary>
        public int                      NumCities           { get; set; }
        public bool                     Killed              { get; set; }
        public float                    CardCoolDownTimer   { get; private set; }

        //-------------------------------------------------------------------------------------------
        // returns whether a card is consumable or not
        //
        public bool IsAllowedToUseCard()
        {
            // Update subtracts whole frame deltas, so the timer usually ends a little below zero.
            // That is why the test is <= and not == 0.
            return CardCoolDownTimer <= 0f;
        }

        //-------------------------------------------------------------------------------------------
        // resets internal cool down timer
        //
        public void UseCard()
        {
            // For example, at 60 frames per second about 600 playing frames pass before
            // IsAllowedToUseCard is true again, unless ResetCoolDown ends the wait at once.
            CardCoolDownTimer = CARD_COOLDOWN_TIME;
        }

        //-------------------------------------------------------------------------------------------
        // resets card cool down timer when watching an advertisement
        //
        public void ResetCoolDown()
        {
            CardCoolDownTimer = 0;
        }

        //-------------------------------------------------------------------------------------------
        // sets the player id and its type
        //
        public void SetId(int _id)
        {
            Id = _id;
            // Id 0 gives NEUTRAL, id 1 gives HUMAN, and every other id, negative ones included,
            // gives AI. Type has no other setter, so this is the only way a player gets its type.
            switch(Id)
            {
                case NEUTRAL_PLAYER_ID: 
                    Type = TypeEnum.NEUTRAL;
                    break;
                case HUMAN_PLAYER_ID:
                    Type = TypeEnum.HUMAN;
                    break;
                default:
                    Type = TypeEnum.AI;
                    break;
            }
        }

        //-------------------------------------------------------------------------------------------
        // updates card cool down timer
        //
        private void Update()
        {
            // Needs Game.Instance. While the game is not playing, the cooldown is frozen.
            if (!Game.Instance.IsPlaying())
            {
                return;
            }

            if (CardCoolDownTimer > 0f)
            {
                CardCoolDownTimer -= Time.deltaTime;
            }
        }
    }
}
