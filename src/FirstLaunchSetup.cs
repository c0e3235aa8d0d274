/*
 * On the first run only, judged by the FirstLaunchDone flag in PlayerPrefs, selects the last
 * quality level and the last entry of Screen.resolutions while keeping the current fullscreen
 * mode. It then saves the flag, so later launches skip all of this.
 */
using UnityEngine;

public class FirstLaunchSetup : MonoBehaviour
{
    void Awake()
    {
        if (PlayerPrefs.GetInt("FirstLaunchDone", 0) == 0)
        {
            // Получаем индекс последней (самой жирной) графики
            int maxQualityIndex = QualitySettings.names.Length - 1;
            QualitySettings.SetQualityLevel(maxQualityIndex, true);

            // Получаем последнее (самое высокое) разрешение
            Resolution maxRes = Screen.resolutions[Screen.resolutions.Length - 1];
            Screen.SetResolution(maxRes.width, maxRes.height, Screen.fullScreenMode);

            PlayerPrefs.SetInt("FirstLaunchDone", 1);
            PlayerPrefs.Save();
            Debug.Log("Первый запуск: Все настройки выкручены на МАКСИМУМ.");
        }
    }
}
