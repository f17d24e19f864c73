/*
 * After base setup, caches the fixture's persistent building-energy data and its template's energy
 * component, so they are available once Init has run.
 */
using UnityEngine;

public class BuildingEnergyInteraction : BaseInteraction
{
	protected GameObject ConBtn;

	protected BuildingEnergyData beData;
	protected BuildingEnergyComponent beComponent;

	public override void Init(InteractionController controller)
	{
		base.Init(controller);
		beData = GameState.Map.Fixtures[Controller.EntityId].BuildingEnergy;
		beComponent = ServiceLocator.EntityTemplates.getEntityTemplateByName(Controller.EntityTemplateId).GetComponent<BuildingEnergyComponent>();
	}
}
