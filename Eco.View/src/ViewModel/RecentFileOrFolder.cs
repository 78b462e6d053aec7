/*
 * Records one recently opened path together with a pin flag and the time it was last loaded, and
 * classifies that path on demand. FileType checks the file system on every read: an existing
 * directory is Folder, a missing path is Unknown, and an existing file is classed as an experiment
 * or study by its extension.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Eco.View.ViewModel
{
  [Serializable]
  public class RecentFileOrFolder
  {
    #region Properties

    private bool _isPinned;

    [DataMemberAttribute]
    public bool IsPinned
    {
      get { return _isPinned; }
      set { _isPinned = value; }
    }

    private string _path;

    [DataMemberAttribute]
    public string Path
    {
      get { return _path; }
      set { _path = value; }
    }

    private DateTime _lastLoaded;

    [DataMemberAttribute]
    public DateTime LastLoaded
    {
      get { return _lastLoaded; }
      set { _lastLoaded = value; }
    }

    public const string ExperimentFileExtension = "ecod";
    public const string StudyFileExtension = "ecos";

    public OpenFileType FileType
    {
      get
      {
        var fi = new FileInfo(Path);
        if (!fi.Exists)
        {
          var di = new DirectoryInfo(Path);
          if (di.Exists)
          {
            return OpenFileType.Folder;
          }
          return OpenFileType.Unknown;
        }

        // Extension includes the dot, so Contains matches ".ecod". It also matches any longer
        // extension containing these letters, and the experiment test runs first.
        if (fi.Extension.Contains(ExperimentFileExtension))
        {
          return OpenFileType.Experiment;
        }

        if (fi.Extension.Contains(StudyFileExtension))
        {
          return OpenFileType.Study;
        }

        return OpenFileType.Unknown;
      }
    }

    #endregion

  }
}
