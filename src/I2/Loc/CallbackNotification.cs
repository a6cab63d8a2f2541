/*
 * When OnModifyLocalization is called, it replaces {PLAYER_COLOR} in the current localized text
 * with the translation of the Color/Red term. Empty text is left untouched.
 */
using UnityEngine;

namespace I2.Loc
{
    public class CallbackNotification : MonoBehaviour
    {
        public void OnModifyLocalization()
        {
            if (string.IsNullOrEmpty(Localize.MainTranslation))
            {
                return;
            }

            string str = LocalizationManager.GetTermTranslation("Color/Red");
            Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", str);
        }
    }
}
