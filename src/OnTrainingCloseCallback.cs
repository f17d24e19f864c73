/// <summary>
/// Run when the training popup closes; true when only the hero it was opened on was viewed.
/// </summary>
public delegate void OnTrainingCloseCallback(bool onlyViewedOriginalHero);
