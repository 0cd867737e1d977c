/*
 * Fills the status panel from networked GameStatus values and the in-game clock. OnEnable pulls
 * current values and asks the server to recompute reputation. Change callbacks registered in Start
 * keep the texts and bars current, and Update rewrites the clock each frame. Callbacks are removed
 * only in OnDestroy, so they also run while the panel is hidden.
 */
using Unity.Netcode;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;


public class StatusUI : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI timeText;
    [SerializeField] TextMeshProUGUI levelText;
    [SerializeField] TextMeshProUGUI expText;
    [SerializeField] TextMeshProUGUI reputationText;
    [SerializeField] TextMeshProUGUI cleanlinessText;
    [SerializeField] TextMeshProUGUI serviceSpeedText;
    [SerializeField] TextMeshProUGUI varietyOfDishesText;
    [SerializeField] UnityEngine.UI.Image reputationImage;
    [SerializeField] UnityEngine.UI.Image expImage;

    void Start()
    {
        // OnEnable runs before the first Start, so it covers the initial values and these
        // callbacks cover later changes.
        GameStatus.Instance.level.OnValueChanged += OnLevelChanged;
        GameStatus.Instance.exp.OnValueChanged += OnExpChanged;
        GameStatus.Instance.reputation.OnValueChanged += OnReputationChanged;
    }

    /// <summary>
    /// Localized prefix for the clock line, refreshed on each enable.
    /// </summary>
    private string dayLocalized = "";
    
    void OnEnable()
    {
        LocalizedString sTemp = new LocalizedString("UI", "InfoScreenStatusDay");
        dayLocalized = sTemp.GetLocalizedString();
        // Level is shown one-based, so a stored 0 displays as 1.
        levelText.text = (GameStatus.Instance.level.Value+1).ToString();
        // levelExp is indexed by the current level to give that level's requirement, for example
        // 50/200.
        expText.text = $"{GameStatus.Instance.exp.Value}/{GameStatus.Instance.gameStatsConfig.levelExp[GameStatus.Instance.level.Value]}";
        
        // Requests a server-side recompute. Any new reputation arrives through
        // OnReputationChanged, while the lines below show the values currently held.
        GameStatus.Instance.UpdateTavernReputationServerRpc();
        UpdateReputationText();
        UpdateBarsFill();
    }

    void Update()
    {
        // Day is shown one-based, like level.
        timeText.text = $"{dayLocalized} {DayNight.Instance.day.Value+1}, {DayNight.Instance.hours.Value}:{DayNight.Instance.minutes:D2}";
    }

    void OnExpChanged(uint previousvalue, uint newvalue)
    {
        expText.text = $"{GameStatus.Instance.exp.Value}/{GameStatus.Instance.gameStatsConfig.levelExp[GameStatus.Instance.level.Value]}";
        UpdateBarsFill();
    }

    void OnLevelChanged(byte previousvalue, byte newvalue)
    {
        levelText.text = (GameStatus.Instance.level.Value+1).ToString();
    }

    void OnReputationChanged(byte previousvalue, byte newvalue)
    {
        // Cleanliness, service speed and variety are re-read only here and in OnEnable, so a
        // reputation change refreshes them too.
        UpdateReputationText();
        UpdateBarsFill();
    }

    void UpdateReputationText()
    {
        LocalizedString s1 = new LocalizedString("UI", "InfoScreenStatusCleanliness");
        s1.Arguments = new object[] { GameStatus.Instance.cleanliness.Value };
        cleanlinessText.text = s1.GetLocalizedString();
        LocalizedString s2 = new LocalizedString("UI", "InfoScreenStatusServiceSpeed");
        s2.Arguments = new object[] { GameStatus.Instance.serviceSpeed.Value };
        serviceSpeedText.text = s2.GetLocalizedString();
        LocalizedString s3 = new LocalizedString("UI", "InfoScreenStatusVariety");
        s3.Arguments = new object[] { GameStatus.Instance.allDishesVariety.Value };
        varietyOfDishesText.text = s3.GetLocalizedString();
        reputationText.text = $"{GameStatus.Instance.reputation.Value}/100";
    }

    void UpdateBarsFill()
    {
        // Fraction of the current level's requirement: 50 of 200 fills a quarter of the bar.
        float valueEXP = (float)GameStatus.Instance.exp.Value * 1f / (float)GameStatus.Instance.gameStatsConfig.levelExp[GameStatus.Instance.level.Value];
        expImage.fillAmount = valueEXP;
        // Reputation is read as a score out of 100, so 75 fills three quarters.
        float valueRep = (float)GameStatus.Instance.reputation.Value / 100;
        reputationImage.fillAmount = valueRep;
    }

    void OnDestroy()
    {
        GameStatus.Instance.exp.OnValueChanged -= OnExpChanged;
        GameStatus.Instance.level.OnValueChanged -= OnLevelChanged;
        GameStatus.Instance.reputation.OnValueChanged -= OnReputationChanged;
    }

}
