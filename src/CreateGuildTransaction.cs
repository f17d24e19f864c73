/// <summary>
/// Creates a guild on the guild service and reports the outcome through its fields and, when given,
/// the calling interior. On success it builds a Guild from the response's guild subtree.
/// </summary>
public class CreateGuildTransaction : BaseTransaction
{
    public Guild NewGuild;
    public bool Successful;
    public string ErrorMessage;

    /// <summary>
    /// This may be null. In that case outcomes are only visible through Successful, NewGuild and
    /// ErrorMessage.
    /// </summary>
    public GuildCreateEditInterior parent;

    public CreateGuildTransaction(string guildName, 
                                  string heraldChoice, 
                                  string heraldColor, 
                                  string heraldForegroundColor,
                                  string description, 
                                  string policy, 
                                  int minTrophies, 
                                  string motd, 
                                  GuildCreateEditInterior parent = null)
        : base()
    {
        this.parent = parent;

        Service = "GuildService";
        Method = "CreateGuild";
        Args["guildName"] = guildName;
        Args["description"] = description;
        Args["joinPolicy"] = policy;
        Args["heraldShape"] = heraldChoice;
        Args["motd"] = motd;
        Args["heraldColor"] = heraldColor;
        Args["heraldForegroundColor"] = heraldForegroundColor;
        Args["minTrophies"] = minTrophies;

        FlushImmediately = true;
    }

    public override void onComplete()
    {
        // These are reset at every completion. ErrorMessage changes only from this default when no
        // result key comes back, and even then it stays Unknown.
        Successful = false;
        ErrorMessage = "Unknown";
        if (ResultsRaw.ContainsKey("result"))
        {
            string errorMessage = ResultsRaw["result"] as string;
            // Both conditions are needed. A result of OK without a guild key falls to the failure
            // branch and reports OK as the error.
            if (errorMessage == "OK" && ResultsRaw.ContainsKey("guild"))
            {
                Successful = true;
                NewGuild = new Guild();
                NewGuild.loadFromServerData(DictionaryExtensions.GetSubtree(ResultsRaw, "guild"), null);

                if(parent != null)
                {
                    parent.OnCreationSuccessful(NewGuild);
                }
            }
            else if (parent != null)
            {
                // The server's result string is passed straight to the interior and is not copied
                // into ErrorMessage.
                parent.OnCreationFailed(errorMessage);
            }
        }
        else if (parent != null)
        {
            // With no result key, the interior is told Unknown.
            parent.OnCreationFailed(ErrorMessage);
        }
    }
}
