/// <summary>
/// Edits the current guild's herald, description, join policy and minimum trophies. It stores the
/// outcome in Successful and ErrorMessage for callers to read.
/// </summary>
public class EditGuildTransaction : BaseTransaction
{
    public Guild UpdatedGuild;
    public bool Successful;
    public string ErrorMessage;

    public EditGuildTransaction(string heraldChoice,
                                string heraldColor,
                                string heraldForegroundColor,
                                string description,
                                string policy,
                                int minTrophies)
        : base()
    {
        Service = "GuildService";
        Method = "EditGuild";
        Args["description"] = description;
        Args["joinPolicy"] = policy;
        Args["heraldShape"] = heraldChoice;
        Args["heraldColor"] = heraldColor;
        Args["heraldForegroundColor"] = heraldForegroundColor;
        Args["minTrophies"] = minTrophies;

        FlushImmediately = true;
    }

    public override void onComplete()
    {
        // These are reset on every completion. With no result key, the outcome is failure with the
        // message Unknown Error.
        Successful = false;
        ErrorMessage = "Unknown Error";
        if (ResultsRaw.ContainsKey("result"))
        {
            string errorMessage = ResultsRaw["result"] as string;
            // Only the exact string OK counts as success. Any other result becomes ErrorMessage.
            // Because SuccessCallback runs after this, a callback sees the final values.
            if (errorMessage == "OK")
            {
                Successful = true;
            }
            else
            {
                ErrorMessage = errorMessage;
            }
        }
    }
}
