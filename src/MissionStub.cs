/*
 * Shows one mission row: name, description, a progress bar with a whole-number percent label, the
 * first reward quantity, and a completion marker. SetValues may arrive before or after Awake. The
 * values are buffered in fields, and ApplyValues runs as soon as both the widget lookups and the
 * values exist.
 */
using UnityEngine;
using UnityEngine.UI;
public class MissionStub : MonoBehaviour
{
    private Text nameTxt;
    private Text descriptionTxt;
    private Text progressTxt;
    private Text rewardQtyTxt;
    private Image missionImg;
    private Image progressFillImg;
    private GameObject complete;
    private string name_;
    private string description_;
    private float completeness_;
    private string[] rewards_;
    private int[] qtys_;
    private Sprite mission_;
    /// <summary>
    /// bInited means Awake has found the widgets, and bSet means values are buffered; whichever
    /// becomes true second triggers ApplyValues.
    /// </summary>
    private bool bInited;
    private bool bSet;

    private void Awake()
    {
        nameTxt = transform.Find("Text/Name").GetComponent<Text>();
        descriptionTxt = transform.Find("Text/Description").GetComponent<Text>();
        missionImg = transform.Find("Icon").GetComponent<Image>();
        progressFillImg = transform.Find("Progress/Color/Fill").GetComponent<Image>();
        progressTxt = progressFillImg.GetComponentInChildren<Text>();
        rewardQtyTxt = transform.Find("Reward/Text").GetComponent<Text>();
        complete = transform.Find("Complete").gameObject;

        bInited = true;

        if (bSet) ApplyValues();
    }

    public void SetValues(string name, string description, float completeness, string[] rewards, int[] qtys, Sprite mission)
    {
        name_ = name;
        description_ = description;
        completeness_ = completeness;
        rewards_ = rewards;
        qtys_ = qtys;
        mission_ = mission;
        bSet = true;
        if (bInited) ApplyValues();
    }

    private void ApplyValues()
    {
        progressFillImg.fillAmount = completeness_;
        // The cast truncates rather than rounds: 0.456 shows 45% and 0.999 shows 99%.
        progressTxt.text = ((int)(completeness_ * 100f)) + "%";
        nameTxt.text = name_;
        descriptionTxt.text = description_;
        // Only the first quantity is displayed, so qtys must hold at least one element or this
        // throws.
        rewardQtyTxt.text = "x" + qtys_[0];
        // The Complete marker appears only once completeness reaches 1.
        complete.SetActive(completeness_ >= 1);
        // A null sprite leaves the prefab's existing icon in place.
        if (mission_ != null) missionImg.sprite = mission_;
    }
}
