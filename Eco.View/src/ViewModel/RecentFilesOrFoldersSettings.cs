using System.Collections.Generic;
using System.Configuration;

namespace Eco.View.ViewModel
{
	/// <summary>
	/// Each list is stored per user under its own key. Binary serialization requires
	/// RecentFileOrFolder and its contents to be serializable by the binary formatter.
	/// </summary>
	public class RecentFilesOrFoldersSettings : ApplicationSettingsBase
	{
		/// <summary>
		/// gets or sets the list of recently opened data sets
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		[SettingsSerializeAs(SettingsSerializeAs.Binary)] // to get around exception you get when serializing list, "There was an error generating the XML document."
		public List<RecentFileOrFolder> RecentExperiments
		{
			get
			{
				// The indexer key must match the property name. Otherwise the settings base cannot
				// find the property and throws.
				return (List<RecentFileOrFolder>)this["RecentExperiments"];
			}

			set
			{
				this["RecentExperiments"] = value;
			}
		}

		/// <summary>
		/// gets or sets the list of recently opened studies
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		[SettingsSerializeAs(SettingsSerializeAs.Binary)] // to get around exception you get when serializing list, "There was an error generating the XML document."
		public List<RecentFileOrFolder> RecentStudies
		{
			get
			{
				return (List<RecentFileOrFolder>)this["RecentStudies"];
			}

			set
			{
				this["RecentStudies"] = value;
			}
		}

		/// <summary>
		/// gets or sets the list of recently opened folders
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		[SettingsSerializeAs(SettingsSerializeAs.Binary)] // to get around exception you get when serializing list, "There was an error generating the XML document."
		public List<RecentFileOrFolder> RecentFolders
		{
			get
			{
				return (List<RecentFileOrFolder>)this["RecentFolders"];
			}

			set
			{
				this["RecentFolders"] = value;
			}
		}
	}
}
