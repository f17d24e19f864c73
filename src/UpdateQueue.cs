/*
 * Runs per-frame updates for queued items until each reports completion. New items go to a locked
 * staging list and are moved into the main list at the start of Update, so adding never changes
 * the list being enumerated.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateQueue 
{
    private int m_frameCount = 0;

    private List<BaseUpdateable> queue = new List<BaseUpdateable>();
    private List<BaseUpdateable> inQueue = new List<BaseUpdateable>();

    public UpdateQueue()
    {

    }

    public void QueueForUpdates(BaseUpdateable updateable)
    {
        lock (this)
        {
            inQueue.Add(updateable);
        }
    }

    public void Update()
    {
        m_frameCount++;

        List<BaseUpdateable> removables = null;

        if (inQueue.Count > 0)
        {
            lock (this)
            {
                for (int i = 0; i < inQueue.Count; i++)
                {
                    queue.Add(inQueue[i]);
                }
                // A fresh list replaces the staging one, so items are moved exactly once.
                inQueue = new List<BaseUpdateable>();
            }
        }

        foreach (BaseUpdateable iter in queue)
        {
            if (iter.isComplete)
            {
                // Completed items are collected and removed after the loop, because removing from
                // a list inside foreach throws.
                if (removables == null)
                {
                    removables = new List<BaseUpdateable>();
                }
                removables.Add(iter);
            }
            else
            {
                iter.MaybeUpdate(m_frameCount);
            }
        }
        if (removables != null)
        {
            for (int i = 0; i < removables.Count; i++)
            {
                queue.Remove(removables[i]);
            }
        }
    }
}
