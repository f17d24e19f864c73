/*
 * File-system helpers built on one recursive listing. GetAllFiles gathers every file under a
 * directory, and the other two methods walk that list to update write times or clear read-only
 * flags before deleting the whole tree.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public static class DirectoryInfoExtensions
{
	public static List<System.IO.FileInfo> GetAllFiles(this DirectoryInfo directory)
	{
		List<FileInfo> list = new List<FileInfo>(directory.GetFiles());
		List<DirectoryInfo> dirlist = new List<DirectoryInfo>(directory.GetDirectories());
		for (int i = 0; i < dirlist.Count; i++)
		{
			// Recursion depth follows folder nesting, and a directory's own files come before
			// those of its subfolders.
			List<FileInfo> files = GetAllFiles(dirlist[i]);
			for (int j = 0; j < files.Count; j++)
			{
				list.Add(files[j]);
			}
		}
		return list;
	}

	public static void DirtyAllFiles(this DirectoryInfo directory)
	{
		List<FileInfo> files = directory.GetAllFiles();
		for (int i = 0; i < files.Count; i++)
		{
			if (files[i].IsReadOnly)
			{
				GameLog.warn(files[i].FullName + " was read only");
			}
			else
			{
				files[i].LastWriteTimeUtc = System.DateTime.UtcNow;
			}
		}
	}

	public static void DeleteRecursive(this DirectoryInfo directory)
	{
		List<FileInfo> files = directory.GetAllFiles();
		for (int i = 0; i < files.Count; i++)
		{
			if (files[i].IsReadOnly)
			{
				// Flags are cleared first because the recursive Delete can reject read-only files.
				files[i].IsReadOnly = false;
			}
		}
		directory.Delete(true);
	}
}
