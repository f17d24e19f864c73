/*
 * Asks the admin service to save a blob for a screen name. The pvp flag picks between the PvP and
 * normal save methods.
 */
using System;

public class AdminSaveBlobTransaction : BaseTransaction
{
    public bool Successful;
    public string ScreenName;

    public AdminSaveBlobTransaction(string screenName, bool pvp = false)
        : base()
    {
        Service = "AdminService";

        GameLog.warn("SAVING " + screenName + " PVP? " + pvp.ToString());
        // Method is chosen here, before queueing, because the base class times the call under its
        // method name.
        if (pvp == true)
        {
            Method = "SavePVPBlob";
        }
        else
        {
            Method = "SaveBlob";
        }


        Args["screenName"] = screenName;
        ScreenName = screenName;
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        // Successful stays false when the key is missing. When the key is present,
        // Convert.ToBoolean turns a value such as true or 1 into true.
        if (ResultsRaw.ContainsKey("successful"))
        {
            Successful = System.Convert.ToBoolean(ResultsRaw["successful"]);
        }

        base.onComplete();
    }
}
