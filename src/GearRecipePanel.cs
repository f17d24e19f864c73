/*
 * Crafting panel that walks down a recipe tree. entityHierarchy is a stack of template ids running
 * from the gear being crafted to the item now shown, and each level has a tree icon.
 * SetTargetEntity shows an item and pushes it if it is new. UpdateCurrentCraft lays out up to four
 * ingredient slots with held and needed counts, the coin cost and craftability hints, and enables
 * or disables the craft button. Choosing an ingredient drills into it or opens a forge view, and
 * GoToHierarchyDepth pops back up. Craft either crafts and animates, or opens the jobs popup when
 * there are no ingredient slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GearRecipePanel : PopupBehavior
{
    public UILabel NameLabel;
    public UILabel BodyText;
    public UILabel CraftCostLabel;
    public UILabel ButtonLabel;

    public UIButton Button;

    public GameObject CraftIconRoot;
    public List<GameObject> CraftIconContainers;

    public List<UIButton> CraftIngredientsButtons;
    public List<UILabel> CraftIconLabels;
    public List<GameObject> CraftableContainers;
    public List<UILabel> CraftableLabels;
    public List<GameObject> CraftableGlow;
    public List<GameObject> CraftSlots;
    public List<GameObject> SlotLayouts;
    public List<GameObject> TreeIconContainers;
    public List<GameObject> TreeIcons;

    public UIParticleSystem CraftPFX;

    /// <summary>
    /// Index 0 is the item the panel opened on, and the last entry is the item being shown. Index i
    /// matches TreeIconContainers[i], and TreeIcons[i] once its icon has been created.
    /// </summary>
    protected List<string> entityHierarchy;
    /// <summary>
    /// Ids of the ingredients other than coins, in slot order. The SelectIngredient handlers index
    /// into it.
    /// </summary>
    protected List<string> recipeEntities;
    /// <summary>
    /// Name of the main icon most recently requested. Creation callbacks compare against it and
    /// discard results from an earlier target.
    /// </summary>
    protected string currentRootAsset;
    /// <summary>
    /// Ingredient icon names requested for the current target. It is cleared on each retarget so
    /// that late callbacks for the old target destroy their objects.
    /// </summary>
    protected List<string> currentCraftAssets;
    protected GearStatsPanel statsPanel;
    /// <summary>
    /// Number of ingredient slots shown, set by SetCraftingLayout. At zero, Craft opens the jobs
    /// popup instead of crafting.
    /// </summary>
    protected int numIngredients;
    protected bool currentlyCraftable;
    protected int currentDepth;
    /// <summary>
    /// Last id passed to SetTargetEntity. OnAnotherPopupClosed retargets it to refresh the counts.
    /// </summary>
    protected string targetEntityId;

    /// <summary>
    /// statsPanel has its stock labels refreshed when a craft finishes at the top level. The lists
    /// are reset before the first target is shown, and the UI manager is told the popup is ready
    /// only after that.
    /// </summary>
    public void Init(string entityTemplateId, GearStatsPanel statsPanel)
    {
        this.statsPanel = statsPanel;
        this.entityHierarchy = new List<string>();
        this.currentCraftAssets = new List<string>();

        this.TreeIcons = new List<GameObject>();
        this.AdjustUnderlay = false;
        this.SetTargetEntity(entityTemplateId);
        ServiceLocator.UIManager.OnPopupReady(this);
    }

    public void OnTweenComplete()
    {
        // Raises the panel depth by 2. Close and SlideIn each lower it by 2 before closing, which
        // keeps the two changes balanced.
        this.gameObject.GetComponent<UIPanel>().depth += 2;
    }

    public void SlideIn()
    {
        // Behaves exactly like Close. It lowers the depth and closes through the base class.
        this.gameObject.GetComponent<UIPanel>().depth -= 2;
        base.Close();
    }

    public override void Close()
    {
        this.gameObject.GetComponent<UIPanel>().depth -= 2;
        base.Close();
    }

    public void Craft()
    {
        // Always acts on the item currently shown, the last entry in the hierarchy.
        string entityId = this.entityHierarchy[this.entityHierarchy.Count - 1];

        // A forge view, or a recipe that costs only coins, lays out zero slots, so the button
        // opens the jobs popup for the item instead.
        if (this.numIngredients == 0)
        {
            ServiceLocator.JobManager.ShowJobsPopup(entityId);
            return;
        }

        bool success = ServiceLocator.GearManager.CraftGear(entityId);

        // When the gear manager reports failure, an error flyup is shown and no animation runs.
        if (!success)
        {
            ServiceLocator.UIManager.ShowFlyupText(JB.Loc("craft_insufficient"), FlyupTextBehavior.ERROR, "FlyupText", 0);
            return;
        }

        this.craftAnimStep1();
    }

    /// <summary>
    /// Each ingredient slot moves to the result icon in 0.05 seconds, with starts staggered by 0.05
    /// seconds. With three slots, the moves start at 0, 0.05 and 0.1 seconds. Only the last move
    /// carries the completion callback, so step 2 runs once, after every slot has arrived.
    /// </summary>
    protected void craftAnimStep1()
    {
        Vector3 endPoint = CraftIconRoot.transform.position;
        for (int i = 0; i < this.numIngredients; i++)
        {
            Hashtable iHash = iTween.Hash("time", 0.05f, "delay", i * 0.05f, "position", endPoint, "easetype", "linear");
            if (i == this.numIngredients - 1)
            {
                iHash.Add("oncompletetarget", this.gameObject);
                iHash.Add("oncomplete", "craftAnimStep2");
            }
            iTween.MoveTo(this.CraftSlots[i], iHash);
        }        
    }

    protected void craftAnimStep2()
    {
        for (int i = 0; i < this.numIngredients; i++)
        {
            // The slots stay hidden until SetCraftingLayout activates them again for the next item
            // shown.
            this.CraftSlots[i].SetActive(false);
        }

        this.CraftPFX.Play();
        // After the pulse, craftAnimComplete is called by name on this object.
        TweenUtil.Pulse(CraftIconRoot, 1.2f, 0.2f, 0, null, this.gameObject, "craftAnimComplete");
    }

    protected void craftAnimComplete()
    {
        // At the top of the tree the crafted gear is finished, so the stock labels are refreshed
        // and the panel closes. Deeper down, the panel returns to the parent so that its counts
        // include the newly crafted ingredient. For example, a hierarchy of [sword, blade] after
        // crafting blade goes back to depth 0, the sword.
        if (this.entityHierarchy.Count <= 1)
        {
            this.statsPanel.UpdateStockLabeling();
            this.SlideIn();
        }
        else
        {
            GameLog.warn("About to go to depth: " + (this.entityHierarchy.Count - 2).ToString());
            this.GoToHierarchyDepth(this.entityHierarchy.Count - 2);
        }
    }

    /// <summary>
    /// Passing false for updateCraftingBase shows only the item's icon and name, without laying out
    /// its recipe. SetForgeView uses this.
    /// </summary>
    public void SetTargetEntity(string entityTemplateId, bool updateCraftingBase = true)
    {
        /* Pull template from loaded templates */
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(entityTemplateId);
        AssetComponent rootAsset = entityTemplate.GetComponent<AssetComponent>();

        this.targetEntityId = entityTemplateId;

        // Old ingredient icons and asset names are cleared first, so pending creation callbacks
        // for the previous target find their names missing and destroy their objects.
        foreach (GameObject activeIngredient in this.CraftIconContainers)
        {
            activeIngredient.DestroyAllChildren();
        }

        this.CraftIconRoot.DestroyAllChildren();
        this.currentCraftAssets.Clear();

        this.BodyText.gameObject.SetActive(false);

        this.currentRootAsset = rootAsset.FramedIcon;
        ServiceLocator.ResourceCache.Create(rootAsset.FramedIcon, this.CraftIconRoot, (GameObject go) =>
        {
            // If another target has requested a different icon since, the late object is destroyed
            // instead of attached.
            if (this.currentRootAsset != rootAsset.FramedIcon)
            {
                UnityEngine.Object.Destroy(go);
            }
            else if (go != null)
            {
                this.CraftIconRoot.AddChild(go);
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                go.GetComponent<UIWidget>().depth = this.CraftIconRoot.GetComponent<UIWidget>().depth + 1;
                // Points the craft particle effect at the new main icon.
                this.CraftPFX.m_target = go.GetComponent<UIWidget>();
            }
        }, false);

        this.ButtonLabel.text = JB.Loc("craft_label");
        this.NameLabel.text = JB.Loc(entityTemplateId, "Items");

        // An id already in the hierarchy is not added again. UpdateCurrentCraft always works on
        // the last entry.
        if (!this.entityHierarchy.Contains(entityTemplateId))
        {
            // Holds the level index before the id is added, so the callback fills this level's
            // container even after the list has grown. The root uses container 0, the first
            // ingredient drilled into uses container 1, and so on.
            int hierarchyScopeHack = this.entityHierarchy.Count;
            ServiceLocator.ResourceCache.Create(rootAsset.FramedIcon, this.TreeIconContainers[hierarchyScopeHack], (GameObject go) =>
            {
                if (go != null)
                {
                    this.TreeIconContainers[hierarchyScopeHack].AddChild(go);
                    this.TreeIcons.Add(go);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    go.GetComponent<UIWidget>().depth = this.TreeIconContainers[hierarchyScopeHack].GetComponent<UIWidget>().depth + 1;
                    go.GetComponent<UIBasicSprite>().width = 62;
                    go.GetComponent<UIBasicSprite>().height = 60;

                    this.TreeIconContainers[hierarchyScopeHack].SetActive(true);

                    // Levels below the root slide in from the left through expandTreeIcon.
                    if (hierarchyScopeHack > 0)
                    {
                        this.expandTreeIcon(go);
                    }
                }
            }, false);

            this.entityHierarchy.Add(entityTemplateId);
        }

        // Resets the craft button to its normal, clickable state. UpdateCurrentCraft may disable
        // it again.
        this.Button.defaultColor = Color.white;
        this.ButtonLabel.color = Color.white;

        this.Button.SetState(UIButtonColor.State.Normal, true);
        this.Button.gameObject.GetComponent<BoxCollider>().enabled = true;

        if (updateCraftingBase)
        {
            this.UpdateCurrentCraft();
        }
    }

    /// <summary>
    /// Shows a forgeable ingredient. The id is pushed onto the hierarchy but laid out with zero
    /// slots, so pressing the button sends Craft to the jobs popup.
    /// </summary>
    protected void SetForgeView(string entityTemplateId)
    {
        this.SetTargetEntity(entityTemplateId, false);

        this.SetCraftingLayout(0);

        this.BodyText.text = JB.Loc("forge_craft_body");
        this.BodyText.gameObject.SetActive(true);
        this.ButtonLabel.text = JB.Loc("forge_button_text");
    }

    public override void OnAnotherPopupClosed()
    {
        // Retargeting refreshes the counts, for example after the jobs popup closes. Because it
        // lays out the recipe again, it replaces a forge view's layout.
        this.SetTargetEntity(this.targetEntityId);

        // Perform the crafting out
        if (this.numIngredients == 0 && this.currentlyCraftable)
        {
            this.craftAnimComplete();
        }
    }

    /// <summary>
    /// Walks the "Recipe" consume amounts of the current item. The coin entry only fills the cost
    /// label. Every other entry takes the next slot, so the slot lists must hold as many entries as
    /// there are non-coin ingredients.
    /// </summary>
    protected void UpdateCurrentCraft()
    {
        GameObject entityTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(this.entityHierarchy[this.entityHierarchy.Count - 1]);
        ItemComponent itemComponent = entityTemplate.GetComponent<ItemComponent>();

        this.recipeEntities = new List<string>();

        int childIndex = 0;
        Dictionary<string, int> consumeAmounts = itemComponent.Requirements.GetConsumeAmounts("Recipe");
        if (!itemComponent.Requirements.Check("Recipe").Success)
        {
            // Failing the recipe requirements disables the button here. The CanCraftGear check
            // below also greys it out and turns off its collider.
            this.Button.state = UIButtonColor.State.Disabled;
        }

        this.CraftCostLabel.gameObject.SetActive(false);
        foreach (KeyValuePair<string, int> recipeData in consumeAmounts)
        {
            if (recipeData.Key == "e_resource_coin")
            {
                this.CraftCostLabel.text = JB.LocWithParams("craft_cost", Hash.Create(
                    "cost", recipeData.Value.ToString("N0")
                ));
                // The cost is shown in white when the player holds enough coins, and in red
                // otherwise.
                if (GameState.Player.GetResourceValue("e_resource_coin") >= recipeData.Value)
                {
                    CraftCostLabel.color = new Color(1f, 1f, 1f, 255f);
                }
                else
                {
                    CraftCostLabel.color = new Color(195f / 255f, 29f / 255f, 0f, 1f);
                }
                this.CraftCostLabel.gameObject.SetActive(true);
                continue;
            }

            GameObject recipeTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(recipeData.Key);
            this.recipeEntities.Add(recipeData.Key);
            AssetComponent craftAsset = recipeTemplate.GetComponent<AssetComponent>();

            if (craftAsset != null)
            {
                this.currentCraftAssets.Add(craftAsset.FramedIcon);
                // childIndex keeps increasing through the loop, so a copy is captured to keep each
                // callback tied to its own container.
                int craftScopeHack = childIndex;
                ServiceLocator.ResourceCache.Create(craftAsset.FramedIcon, this.CraftIconContainers[craftScopeHack], (GameObject go) =>
                {
                    // The callback destroys an icon whose name is no longer requested, because the
                    // panel was retargeted while it loaded.
                    if (!this.currentCraftAssets.Contains(craftAsset.FramedIcon))
                    {
                        UnityEngine.Object.Destroy(go);
                    }
                    else if (go != null)
                    {
                        this.CraftIconContainers[craftScopeHack].AddChild(go);
                        go.transform.localPosition = new Vector3(-1, -9, 0);
                        go.transform.localScale = new Vector3(.6f, .6f, .6f);
                        go.GetComponent<UIWidget>().depth = 46;
                    }
                });
            }

            double amountHeld = GameState.Player.GetResourceValue(recipeData.Key);
            // Shows held over needed. Holding 2 of 5 reads "2/5".
            this.CraftIconLabels[childIndex].text = amountHeld.ToString("N0") + "/" + recipeData.Value.ToString("N0");

            // The craftable badge appears only for an ingredient that is itself craftable and of
            // which none is held. It is green with a glow when the ingredient can be crafted now,
            // and reddish without a glow otherwise.
            if (this.CheckIngredientValid(recipeData.Key) && amountHeld == 0)
            {
                this.CraftableContainers[childIndex].SetActive(true);
                ItemComponent ic = recipeTemplate.GetComponent<ItemComponent>();

                if (ic.CanCraftCurrently())
                {
                    this.CraftableLabels[childIndex].color = new Color(102 / 255f, 238 / 255f, 134 / 256f);
                    this.CraftableGlow[childIndex].SetActive(true);
                }
                else
                {
                    this.CraftableLabels[childIndex].color = new Color(255 / 255f, 118 / 255f, 95 / 256f);
                    this.CraftableGlow[childIndex].SetActive(false);
                }
            }
            else
            {
                this.CraftableContainers[childIndex].SetActive(false);
                this.CraftableGlow[childIndex].SetActive(false);
            }

            // The count is white when the player holds enough, and red otherwise.
            if (amountHeld >= recipeData.Value)
            {
                CraftIconLabels[childIndex].color = new Color(1f, 1f, 1f, 255f);
            }
            else
            {
                CraftIconLabels[childIndex].color = new Color(195f / 255f, 29f / 255f, 0f, 1f);
            }

            childIndex++;


        }

        // The gear manager's verdict on the current item decides whether the button stays usable.
        if (!ServiceLocator.GearManager.CanCraftGear(this.entityHierarchy[this.entityHierarchy.Count - 1]))
        {
            this.currentlyCraftable = false;
            Button.defaultColor = Color.gray;
            this.ButtonLabel.color = Color.gray;
            Button.SetState(UIButtonColor.State.Disabled, true);
            Button.gameObject.GetComponent<BoxCollider>().enabled = false;
        }
        else
        {
            this.currentlyCraftable = true;
        }

        this.Button.UpdateColor(true);

        // Lays out the slots for the number of non-coin ingredients just counted.
        this.SetCraftingLayout(childIndex);
    }

    public void SelectIngredient0()
    {
        // Each slot button picks the ingredient at its own index in the recipe order.
        this.TrySelectIngredient(this.recipeEntities[0]);
    }

    public void SelectIngredient1()
    {
        this.TrySelectIngredient(this.recipeEntities[1]);
    }

    public void SelectIngredient2()
    {
        this.TrySelectIngredient(this.recipeEntities[2]);
    }

    public void SelectIngredient3()
    {
        this.TrySelectIngredient(this.recipeEntities[3]);
    }

    /// <summary>
    /// A craftable ingredient is drilled into. A forgeable one gets the forge view, but only when
    /// the active map scene has a forge building. Anything else is ignored.
    /// </summary>
    protected void TrySelectIngredient(string etId)
    {
        MapScene activeScene = ServiceLocator.SceneManager.GetActiveScene() as MapScene;
        string forgeId = activeScene.FindForgeBuilding();

        if (this.CheckIngredientValid(etId))
        {
            this.SetTargetEntity(etId);
        }
        else if (this.CheckForge(etId) && forgeId != null)
        {
            this.SetForgeView(etId);
        }
    }

    protected bool CheckForge(string etId)
    {
        return ServiceLocator.JobManager.IsForgeable(etId);
    }

    /// <summary>
    /// True exactly when the ingredient's item reports itself craftable.
    /// </summary>
    protected bool CheckIngredientValid(string etId)
    {
        GameObject craftTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName(etId);
        ItemComponent craftItem = craftTemplate.GetComponent<ItemComponent>();

        if (!craftItem.IsCraftable())
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void GoToDepth0()
    {
        this.GoToHierarchyDepth(0);
    }

    public void GoToDepth1()
    {
        this.GoToHierarchyDepth(1);
    }

    public void GoToDepth2()
    {
        this.GoToHierarchyDepth(2);
    }

    /// <summary>
    /// Returns without change when the target level is already shown or lies beyond the stack.
    /// Otherwise it pops entries deepest first. With animation, each icon collapses 0.1 seconds
    /// after the one before. For example, with three levels and depth 0, index 2 collapses at once
    /// and index 1 after 0.1 seconds, and then index 0 is retargeted.
    /// </summary>
    protected void GoToHierarchyDepth(int depth, bool animate = true)
    {
        if (depth == this.entityHierarchy.Count - 1 || depth >= this.entityHierarchy.Count)
        {
            return;
        }

        this.currentDepth = depth;
        int delayMultiplier = 0;

        while (this.entityHierarchy.Count > depth + 1)
        {
            GameObject icon = null;
            // A level's icon is removed only if its creation callback has already added it to
            // TreeIcons.
            if (this.TreeIcons.Count > this.entityHierarchy.Count - 1)
            {
                icon = this.TreeIcons[this.entityHierarchy.Count - 1];
                this.TreeIcons.RemoveAt(this.entityHierarchy.Count - 1);
            }
            this.entityHierarchy.RemoveAt(this.entityHierarchy.Count - 1);

            if (animate && icon != null)
            {
                this.collapseTreeIcon(icon, 0.1f * delayMultiplier++);
            }
            else if (icon != null)
            {
                UnityEngine.Object.Destroy(icon);
                // Without animation, the icon is destroyed and its container hidden at once. Unity
                // defers Destroy, so the icon's parent can still be reached on the next line.
                icon.transform.parent.gameObject.SetActive(false);
            }
        }

        // The target id is already in the hierarchy, so SetTargetEntity does not push it again and
        // the stack ends at this depth.
        this.TreeIconContainers[depth].SetActive(true);
        this.SetTargetEntity(this.entityHierarchy[depth]);
    }

    /// <summary>
    /// Moves the container 60 units left and then tweens it back to its original spot over 0.1
    /// seconds, so the icon slides in.
    /// </summary>
    protected void expandTreeIcon(GameObject icon)
    {
        GameObject container = icon.transform.parent.gameObject;
        Vector3 origPosition = container.transform.localPosition;
        container.transform.setLocalX(origPosition.x - 60);

        Hashtable moveHash = iTween.Hash(
            "time", 0.1f,
            "position", origPosition,
            "islocal", true,
            "easetype", "linear"
        );
        iTween.MoveTo(container, moveHash);
    }

    /// <summary>
    /// Slides the container 60 units left after the given delay. The completion parameters carry
    /// the original position, so the container can be restored after it is hidden.
    /// </summary>
    protected void collapseTreeIcon(GameObject icon, float delay)
    {
        GameObject container = icon.transform.parent.gameObject;
        Vector3 finalPosition = container.transform.localPosition;
        finalPosition.x -= 60;

        Hashtable completeParams = new Hashtable();
        completeParams.Add("icon", icon);
        completeParams.Add("container", container);
        completeParams.Add("position", container.transform.localPosition);

        Hashtable moveHash = iTween.Hash(
            "time", 0.1f,
            "delay", delay,
            "position", finalPosition,
            "islocal", true,
            "easetype", "linear",
            "oncompletetarget", this.gameObject,
            "oncomplete", "onCollapseTreeIconComplete",
            "oncompleteparams", completeParams
        );
        iTween.MoveTo(container, moveHash);
    }

    protected void onCollapseTreeIconComplete(System.Collections.Hashtable args)
    {
        // Destroys the icon, hides the container and returns it to its original position, ready
        // for reuse by the next item drilled into at this level.
        GameObject icon = args["icon"] as GameObject;
        GameObject container = args["container"] as GameObject;
        Vector3 position = (Vector3) args["position"];

        UnityEngine.Object.Destroy(icon);
        container.SetActive(false);
        container.transform.localPosition = position;
    }

    /// <summary>
    /// Activates only the slot layout at index ingredients − 1, then positions the slots. With 3
    /// ingredients, x is −100, 0 and 100. Any count other than 1 to 4, including 0, hides all four
    /// slots, so CraftSlots must hold at least four entries.
    /// </summary>
    protected void SetCraftingLayout(int ingredients)
    {
        this.numIngredients = ingredients;

        for (int i = 0; i < this.SlotLayouts.Count; i++)
        {
            this.SlotLayouts[i].SetActive(ingredients - 1 == i);
        }

        foreach (GameObject slot in this.CraftSlots)
        {
            slot.SetActive(true);
        }

        if (ingredients == 2)
        {
            this.CraftSlots[0].transform.localPosition = new Vector3(-40, -20f, 0);
            this.CraftSlots[1].transform.localPosition = new Vector3(40, -20f, 0);

            this.CraftSlots[2].SetActive(false);
            this.CraftSlots[3].SetActive(false);
        }
        else if (ingredients == 3)
        {
            this.CraftSlots[0].transform.localPosition = new Vector3(-100, -20f, 0);
            this.CraftSlots[1].transform.localPosition = new Vector3(0, -20f, 0);
            this.CraftSlots[2].transform.localPosition = new Vector3(100, -20f, 0);


            this.CraftSlots[3].SetActive(false);
        }
        else if (ingredients == 4)
        {
            this.CraftSlots[0].transform.localPosition = new Vector3(-120, -20f, 0);
            this.CraftSlots[1].transform.localPosition = new Vector3(-40, -20f, 0);
            this.CraftSlots[2].transform.localPosition = new Vector3(40, -20f, 0);
            this.CraftSlots[3].transform.localPosition = new Vector3(120, -20f, 0);
        }
        else if (ingredients == 1)
        {
            this.CraftSlots[0].transform.localPosition = new Vector3(0, -20f, 0);

            this.CraftSlots[1].SetActive(false);
            this.CraftSlots[2].SetActive(false);
            this.CraftSlots[3].SetActive(false);
        }
        else
        {
            this.CraftSlots[0].SetActive(false);
            this.CraftSlots[1].SetActive(false);
            this.CraftSlots[2].SetActive(false);
            this.CraftSlots[3].SetActive(false);
        }
    }
}
