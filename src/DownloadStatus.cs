using UnityEngine;
using System;
using System.Collections.Generic;

// =============================================================================
// DownloadStatus: Captures and monitors the progress of downloads and has a
// simple interface for detecting and notifying about the progress.
// =============================================================================
public class DownloadStatus
{
  // ==========================================================================
  // STATIC DATA MEMBERS
  // ==========================================================================

  // Singleton instance
  private static DownloadStatus m_Instance = null;
  public static DownloadStatus Instance
  {
    get
    {
      if (m_Instance == null)
      {
        m_Instance = new DownloadStatus();
      }
      return m_Instance;
    }
  } 

  // ==========================================================================
  // DATA MEMBERS
  // ==========================================================================

  // Bytes downloaded so far
  public int BytesProgress;

  // Total bytes of the downloads
  public int TotalBytes;
  
  // Number of downloads in progress
  public int DownloadsInProgress;

  // Number of downloads complete
  public int DownloadsComplete;

  // Total progress of all downloads
  public float TotalProgress;

  // Progress as a percentage [0.0, 1.0]
  public float ProgressPercentage;

  List<DownloadInProgress> URLs = new List<DownloadInProgress>();

  public DownloadStatus()
  {
  }

  public bool HasActiveDownloads
  {
    get {
      // Only Capture sets DownloadsInProgress, so this stays true after every download finishes,
      // until Reset.
      return (DownloadsInProgress > 0);
    }
  }

  // ==========================================================================
  // MEMBER FUNCTIONS
  // ==========================================================================
  public DownloadStatus Update()
  {
    int nNumCompleted = 0;
    int nCurBytesDone = 0;
    float nCurBytesProgress = 0;

    // Go through each one and get updated information
    foreach (DownloadInProgress url in URLs)
    {
      // Save off the previous total bytes for comparison
      int prevTotalBytes = url.TotalBytes;

      // Only process URLs that have an active request
      if ((url != null) && 
          (url.Chosen != null) && 
          (url.Chosen.m_WWW != null))
      {
        // Update the total bytes of this file
        url.CheckTotalBytes();

        // Update the status total if needed
        if (url.TotalBytes != prevTotalBytes)
        {
          // Applies only the change, so a size learned after Capture adjusts the total without
          // re-summing: 0 then 500 adds 500.
          TotalBytes += (url.TotalBytes - prevTotalBytes);
        }

        // Get the number of bytes completed and update the percentage
        if (url.Chosen.Done || (url.Chosen.m_WWW.progress == 1))
        {
          nCurBytesProgress += 1;
          nNumCompleted++;
          nCurBytesDone += url.TotalBytes;
        }
        else
        {
          nCurBytesProgress += url.Chosen.m_WWW.progress;
        }
      }
    }
    // Holds whole files only; bytes of unfinished downloads are not counted.
    BytesProgress = nCurBytesDone;
    DownloadsComplete = nNumCompleted;

    if (DownloadsInProgress > 0)
    {
      // Averages per-download fractions, so each download weighs the same whatever its size: one
      // finished and one at 0.5 gives (1 + 0.5) / 2 = 0.75.
      ProgressPercentage = nCurBytesProgress / (float) DownloadsInProgress;
    }
    else
    {
      // With nothing captured this avoids dividing by zero.
      ProgressPercentage = 0;
    }

    return this;
  }

  public void Capture()
  {
    // Go through all of the web requests and capture their total sizes from the URL string
    int nTotalBytes = 0;
    foreach (KeyValuePair<string, List<HTTPRequest>> searchUrl in HTTPRequest.WaitQueue)
    {
      foreach (HTTPRequest webReq in searchUrl.Value)
      {
		// Only the chosen request per URL that is not cached is tracked.
		if (webReq.ChosenOne && (webReq.Cached == false))
		{
          DownloadInProgress inProgress = new DownloadInProgress();
          inProgress.Chosen = webReq;
          inProgress.CheckTotalBytes();
          inProgress.URL = searchUrl.Key;
          nTotalBytes += inProgress.TotalBytes;
          URLs.Add(inProgress);
		}
      }
    }
    DownloadsInProgress = URLs.Count;
    TotalBytes = nTotalBytes;

    // Now update
    Update();
  }
 
  public static void Reset()
  {
    // The next Instance access builds a fresh object with an empty list.
    m_Instance = null;
  }
}
