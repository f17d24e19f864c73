/*
 * Renders one guild in a guild list with its name, policy, member count, honor and sigil, and
 * passes itself to the caller's handler when clicked.
 */
using UnityEngine;

public delegate void GuildListItemClickHandler(GuildListItem item);

public class GuildListItem : MonoBehaviour
{
	public GuildListItemClickHandler ClickCallback;
	
	public GuildDigest Digest;
	public GameObject BannerRoot;
	public UILabel GuildNameLabel;
	public UILabel PolicyLabel;
	public UILabel MembersLabel;
	public UILabel MembersCountLabel;
	public UILabel TotalHonorLabel;
	
	public GuildSigil Sigil;

	public void Setup(GuildDigest digest, GuildListItemClickHandler onClicked)
	{
		ClickCallback = onClicked;
		Digest = digest;
		GuildNameLabel.text = digest.GuildName;
		// The policy text key is built by appending the digest's Policy value to a fixed prefix.
		PolicyLabel.text = JB.Loc("guild_policy_option_"+digest.Policy);
		MembersLabel.text = JB.Loc("guild_members_label");
		MembersCountLabel.text = digest.MemberCount.ToString("N0")+"/"+digest.Capacity.ToString("N0");
		TotalHonorLabel.text = digest.TotalHonor.ToString("N0");
		// A sigil left from an earlier Setup is destroyed before a new one is rendered.
		if (Sigil != null) {
			Destroy(Sigil.gameObject);
		}
		Sigil = GuildSigil.Render(BannerRoot, digest, 25);
	}
	
	public void OnItemClicked()
	{
		if (ClickCallback != null) {
			ClickCallback(this);
		}
	}
}
