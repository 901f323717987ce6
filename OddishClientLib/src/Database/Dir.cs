/*
 * Resolves the directories that may hold the client database and lists them in a fixed order. Each
 * property builds its OddishPath on first read and caches it in a static field, and All reuses
 * those cached values.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using OddishClientLib.Util;
using System;
using System.Drawing.Imaging;


namespace OddishClientLib.Database
{
	public class Dir
	{
		static OddishPath[] all = null;
		public static OddishPath[] All
		{
			get
			{
				if (null == Dir.all)
				{
					// Order is fixed: the folder beside the executable comes before the per-user
					// LocalApplicationData folder.
					Dir.all = new OddishPath[]
					{
						Dir.CurWorkDBDir,
						Dir.LocalAppDataDBDir
					};
				}
				return Dir.all;
			}
		}

		static OddishPath curWorkDBDir = null;
		public static OddishPath CurWorkDBDir
		{
			get
			{
				if (null == Dir.curWorkDBDir)
				{
					Dir.curWorkDBDir = OddishPath.ExeDir().Join("../OddishDB");
				}
				return Dir.curWorkDBDir;
			}
		}

		static OddishPath localAppDataDBDir = null;
		public static OddishPath LocalAppDataDBDir
		{
			get
			{
				if (null == Dir.localAppDataDBDir)
				{
					Dir.localAppDataDBDir = new OddishPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BaseDirEnum.NoBaseDir).Join("Zenvalor/Oddish/database");
				}
				return Dir.localAppDataDBDir;
			}
		}
	}
}
