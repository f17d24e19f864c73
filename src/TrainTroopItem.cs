/*
 * One slot in the war college training list, bound to a troop template id (EtId) and to the
 * fixture (entityId) whose PvpCrafting queue it reflects. SetupEmpty blanks the slot. Setup binds
 * it, and SetupPanel loads the icon, level and initial production state. Sync recomputes the
 * remaining time from the craft start time and the server clock, and switches to the finished
 * state when crafting ends. Remove and rush clicks go to the parent WarCollegePopup.
 */
using UnityEngine;

public class TrainTroopItem : MonoBehaviour
{
    public GameObject IconRoot;
    public GameObject CheckMark;
    public GameObject RushButton;

    public GameObject MinusButton;
    public UIProgressBar ProgressBar;
    public UILabel TimeLeftText;
    public UILabel ButtonTimeLeftText;
    public UILabel LevelLabel;

    protected WarCollegePopup Parent;
    /// <summary>
    /// Full process time in seconds from the template's ShopComponent; it is the denominator of the
    /// progress fraction.
    /// </summary>
    protected double duration;
    
    protected string entityId;
    /// <summary>
    /// Icon instance created asynchronously by SetupPanel and destroyed by Reset.
    /// </summary>
    protected GameObject Icon = null;

    public string EtId { get; protected set; }

    /// <summary>
    /// A null or empty EtId marks an unassigned slot.
    /// </summary>
    public bool isEmpty
    {
        get
        {
            return EtId == null || EtId == string.Empty;
        }
    }

    /// <summary>
    /// True when units of this type are queued or crafting at the bound fixture. It returns false
    /// for empty slots before Fixtures is indexed.
    /// </summary>
    public bool isInProduction
    {
        get
        {
            if (isEmpty)
            {
                return false;
            }
            return GameState.Map.Fixtures[entityId].PvpCrafting.NumUnitsInProduction(EtId) > 0;
        }
    }

    public void SetupEmpty(WarCollegePopup parent)
    {
        Parent = parent;
        Reset();
    }

    protected void Reset()
    {
        if (Icon != null)
        {
            GameObject.Destroy(Icon);
            Icon = null;
        }

        EtId = null;
        entityId = null;
        ProgressBar.gameObject.SetActive(false);
        CheckMark.SetActive(false);
        TimeLeftText.gameObject.SetActive(false);
        RushButton.SetActive(false);
        LevelLabel.gameObject.SetActive(false);
        MinusButton.SetActive(false);
    }

    public void Setup(string etId, string entityId, WarCollegePopup parent)
    {
        EtId = etId;
        this.entityId = entityId;
        Parent = parent;
        SetupPanel();
    }

    /// <summary>
    /// Requires EtId and entityId, both set by Setup.
    /// </summary>
    public void SetupPanel()
    {
        GameObject unit = ServiceLocator.EntityTemplates.getEntityTemplateByName(EtId);
        AssetComponent ac = unit.GetComponent<AssetComponent>();
        ShopComponent shopComponent = unit.GetComponent<ShopComponent>();
        duration = shopComponent.ProcessTime;

        // The icon arrives in a callback, so Icon may still be null right after this call. It is
        // sized to 100 wide with its aspect kept, at depth 3.
        ServiceLocator.ResourceCache.Create(ac.Icon, IconRoot, delegate(GameObject go)
        {
            Icon = go;
            IconRoot.AddChild(go);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            UIWidget widget = go.GetComponent<UIWidget>();
            widget.MakePixelPerfect();
            widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
            widget.width = 100;
            widget.depth = 3;

        });
     

        if (LevelLabel != null)
        {
            LevelLabel.gameObject.SetActive(true);
            // The shown level is the stored "<EtId>_level" counter plus one; for example, a
            // counter of 2 shows level 3.
            int lvl = (int)GameState.Player.GetCounterValue(EtId + "_level") + 1;
            LevelLabel.text = JB.LocWithParams("research_level", "Research", Hash.Create("level", lvl.ToString("N0")));
        }
            
        // Setup time bar and time left text if being crafted or on the queue
        if (isInProduction)
        {
            // The unit currently crafting shows its full duration with the bar at zero, while
            // queued units hide both. In either case the remove button shows and the check mark
            // hides.
            if (isCurrentlyCrafting)
            {
                TimeLeftText.text = Util.FormatTime(duration);
                TimeLeftText.gameObject.SetActive(true);
                ProgressBar.gameObject.SetActive(true);
            }
            else
            {
                TimeLeftText.gameObject.SetActive(false);
                ProgressBar.gameObject.SetActive(false);
            }

            ProgressBar.value = 0;
            ProgressBar.SyncDisplayValue();
            CheckMark.SetActive(false);
            MinusButton.SetActive(true);
        }
        else
        {
            ProgressBar.gameObject.SetActive(false);
            TimeLeftText.gameObject.SetActive(false);
            CheckMark.SetActive(true);
            MinusButton.SetActive(false);
        }
    }

    public void Refresh()
    {
    }

    /// <summary>
    /// Returns 0 for empty or idle slots; otherwise craftingTimeRemaining, which is the full
    /// duration for a queued unit.
    /// </summary>
    public double TotalTimeRequired()
    {
        if (isEmpty)
            return 0;
        if (!isInProduction)
            return 0;
        return craftingTimeRemaining;
    }

    /// <summary>
    /// For the unit currently crafting: start time + duration - server now in seconds. Example:
    /// started at 1000 s, duration 60, server at 1,045,000 ms gives 1060 - 1045 = 15 s. Other units
    /// report the full duration.
    /// </summary>
    protected double craftingTimeRemaining
    {
        get
        {
            PvpCraftingData pcd = GameState.Map.Fixtures[entityId].PvpCrafting;
            double totalTime = duration;

            // if current unit
            if (pcd.IsCrafting(EtId))
            {
                totalTime = (pcd.CurrentUnitStartTime(EtId) + duration) - (ServiceLocator.time.projectedServerTimeInMilliseconds / 1000.0);
            }

            return  totalTime;
        }
    }

    protected bool isCurrentlyCrafting
    {
        get
        {
            PvpCraftingData pcd = GameState.Map.Fixtures[entityId].PvpCrafting;
            double totalTime = duration;
            return  pcd.IsCrafting(EtId);
        }
    }

    /// <summary>
    /// Example: 15 s left of 60 gives a bar value of 0.75. Once the remaining time reaches zero or
    /// below, the value is at least 1 and the slot switches to the finished state.
    /// </summary>
    protected void UpdateProgress()
    {
        double timeLeft = craftingTimeRemaining;
        TimeLeftText.text = Util.FormatTime(timeLeft);
        float newVal = 1f - (float)(timeLeft / duration);
        ProgressBar.value = newVal;
        ProgressBar.SyncDisplayValue();

        if (newVal >= 1)
        {
            ProgressBar.gameObject.SetActive(false);
            TimeLeftText.gameObject.SetActive(false);
            CheckMark.SetActive(true);
            MinusButton.SetActive(false);
            RushButton.SetActive(false);
        }
        else
        {
            ProgressBar.gameObject.SetActive(true);
            TimeLeftText.gameObject.SetActive(true);
        }
    }

    public void Sync()
    {
        // Idle slots show the finished state. Only the unit currently crafting updates its
        // progress; queued units keep what SetupPanel set.
        if (isEmpty)
            return;
        if (!isInProduction)
        {
            ProgressBar.gameObject.SetActive(false);
            TimeLeftText.gameObject.SetActive(false);
            CheckMark.SetActive(true);
            MinusButton.SetActive(false);
            RushButton.SetActive(false);
            return;
        }

        if (isCurrentlyCrafting)
        {
            UpdateProgress();
        }
    }

    public void OnRemoveClicked()
    {
        // Removal is attempted only for occupied slots that are still in production.
        if (isEmpty || !isInProduction)
            return;

        RemoveCreature();
    }

    protected void RemoveCreature()
    {
        // Refresh is empty, so the display changes only through the parent or a later Sync or
        // Setup.
        Parent.TryRemove(this);
        Refresh();
    }

    public void OnRushClicked()
    {
        // Switches to the finished display right after asking the parent to rush, without
        // rereading the crafting data.
        Parent.RushSingleTroop(this);

        CheckMark.SetActive(true);
        TimeLeftText.gameObject.SetActive(false);
        RushButton.SetActive(false);
        MinusButton.SetActive(false);
        ProgressBar.gameObject.SetActive(false);
    }
}
