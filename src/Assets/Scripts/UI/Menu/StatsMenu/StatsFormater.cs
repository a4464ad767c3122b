/*
 * Writes one value, read from the global user settings under _saveEntry, into the UILabel on this
 * object, formatted according to _format. StatsMenu calls Init when its panel switches in, so the
 * label reflects the stored value at that moment. Each format has its own text for a missing
 * entry.
 */
using UnityEngine;

public class StatsFormater : MonoBehaviour {

    private enum EFormat
    {
        E_MONEY,
        E_INT,
        E_TIME,
        E_TEXT,
        /// <summary>
        /// Shows the stored integer plus one, so stored 4 displays "5" and a missing entry displays
        /// "1".
        /// </summary>
        E_PLUSONE
    }

    [SerializeField]
    private string _saveEntry;
    [SerializeField]
    private EFormat _format = EFormat.E_TEXT;

    public void Init()
    {
        int storedValue = 0;
        string storedText = string.Empty;
        float storedFloatValue = 0;

        switch (_format)
        {
            case EFormat.E_MONEY:
                storedValue = 0;
                if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, _saveEntry, out storedValue))
                {
                    GetComponent<UILabel>().text = "0$";
                }
                else
                {
                    GetComponent<UILabel>().text = storedValue + "$";
                }
                break;
            case EFormat.E_INT:
                storedValue = 0;
                if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, _saveEntry, out storedValue))
                {
                    GetComponent<UILabel>().text = "0";
                }
                else
                {
                    GetComponent<UILabel>().text = storedValue.ToString();
                }
                break;
            case EFormat.E_PLUSONE:
                storedValue = 0;
                if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, _saveEntry, out storedValue))
                {
                    GetComponent<UILabel>().text = "1";
                }
                else
                {
                    GetComponent<UILabel>().text = (storedValue + 1).ToString();
                }
                break;
            case EFormat.E_TEXT:
                storedText = string.Empty;
                if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, _saveEntry, out storedText))
                {
                    GetComponent<UILabel>().text = string.Empty;
                }
                else
                {
                    GetComponent<UILabel>().text =storedText;
                }
                break;
            // Stored as seconds in a float, for example 125.7 seconds.
            case EFormat.E_TIME:
                storedFloatValue = 0;
                if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, _saveEntry, out storedFloatValue))
                {
                    GetComponent<UILabel>().text = "0:00";
                }
                else
                {
                    // MM:SS only
                    GetComponent<UILabel>().text = string.Format("{0:00}:{1:00}", Mathf.Floor(storedFloatValue / 60), (Mathf.Floor(storedFloatValue) % 60));
                }
                break;
        }
    }
}
