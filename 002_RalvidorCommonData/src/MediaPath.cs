/*
 * Value type that splits a media file location into a root folder, a subfolder chain and a bare
 * file name. It recombines them into directory and full paths, and creates file names that do not
 * yet exist on disk. Parse builds an instance from a full path. GenerateFileName fills
 * CompactFileName from naming parts, and GenerateSpawnedFileName returns a copy named after an
 * existing file with a new random suffix. Both generators compose names against BasePath and retry
 * while File.Exists reports a clash.
 */
using System;
using System.Linq;
using System.Text;
using Ralvidor.Essentials;
using System.IO;

namespace Ralvidor.CommonData
{
    public struct MediaPath
    {
        string RootPath_;public string RootPath { get { return RootPath_; } }//path   Например D:\MEDIA
        string SubPath_, CompactFileName_;
        public string SubPath { get { return SubPath_; } }//subfolder  через разделитель может быть подпапка. Например NI02\UID\PatientID
        public string CompactFileName {
            get { return CompactFileName_; }//filename.ext  Например Video-[TrackID]-[TIMESTAMP].ext
            set { CompactFileName_ = value; }
        }
        public MediaPath(string RootPath_, string SubPath_, string CompactFileName_)
        {
            this.RootPath_ = RootPath_;
            this.SubPath_ = SubPath_;
            this.CompactFileName_ = CompactFileName_;
        }
        public static MediaPath Empty { get { return new MediaPath(null, null, null); } }
        /// <summary>
        /// Empty means all three parts are null; a part set to an empty string makes the path
        /// non-empty but not valid.
        /// </summary>
        public bool IsEmpty { get { return (RootPath == null) && (SubPath == null) && (CompactFileName == null); } }
        public bool IsValid { get { return !string.IsNullOrEmpty(RootPath) && !string.IsNullOrEmpty(CompactFileName); } }
        /// <summary>
        /// Builds Prefix-TrackID-TimeValue-token plus Extention, skipping missing parts. With
        /// "VID", 3, "T1", no sample and ".avi", a name looks like VID-3-T1-04AF.avi. The extension
        /// is appended as given, so it must carry its own dot.
        /// </summary>
        public bool GenerateFileName(string Prefix, int TrackID, string TimeValue, string Extention, string SampleTempFileName)
        {
            if (!IsEmpty)
            {
                string filename = null;
                string fn = null;
                while (filename == null || File.Exists(filename))
                {
                    StringBuilder sb = new StringBuilder();
                    if (!string.IsNullOrEmpty(Prefix))
                    {
                        sb.Append(Prefix);
                        sb.Append("-");
                    }
                    if (TrackID != -1)
                    {
                        sb.Append(TrackID);
                        sb.Append("-");
                    }
                    if (!string.IsNullOrEmpty(TimeValue))
                    {
                        sb.Append(TimeValue);
                        sb.Append("-");
                    }
                    string sampleToken = null;
                    if (!string.IsNullOrEmpty(SampleTempFileName))
                    {
                        string name = Path.GetFileNameWithoutExtension(SampleTempFileName);
                        // The token is the four characters after the first two of the sample name,
                        // so "ab1234" gives "1234"; shorter names fall back to a random token.
                        if (name.Length >= 6)
                        {
                            sampleToken = name.Substring(2, 4);
                        }
                        // Cleared after the first pass, so if that name already exists, later
                        // passes use random tokens instead of repeating the same clash.
                        SampleTempFileName = null;
                    }
                    if (sampleToken == null)
                    {
                        sampleToken = CommonProc.GetRandom(0xFFFF).ToString("X4");
                    }
                    sb.Append(sampleToken);
                    if (!string.IsNullOrEmpty(Extention))
                    {
                        sb.Append(Extention);
                    }
                    fn = sb.ToString();
                    filename = CommonProc.IncludeSeparator(BasePath) + fn;
                }
                // Only the bare name is stored. Because this is a struct, the change lands on the
                // variable the method was called on, and calling it on a copy leaves the original
                // unchanged.
                CompactFileName_ = fn;
                return !string.IsNullOrEmpty(filename);
            }
            return false;
        }
        public string BasePath
        {
            get
            {
                if (!string.IsNullOrEmpty(RootPath))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(CommonProc.IncludeSeparator(RootPath));
                    if (!string.IsNullOrEmpty(SubPath))
                    {
                        sb.Append(CommonProc.IncludeSeparator(SubPath));
                    }
                    return sb.ToString();
                }
                return null;
            }
        }
        public string FullFileName
        {
            get
            {
                // Unlike IsValid, this also rejects a file name made only of whitespace, returning
                // null.
                if (!string.IsNullOrEmpty(RootPath) && !string.IsNullOrWhiteSpace(CompactFileName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(CommonProc.IncludeSeparator(RootPath));
                    if (!string.IsNullOrEmpty(SubPath))
                    {
                        sb.Append(CommonProc.IncludeSeparator(SubPath));
                    }
                    sb.Append(CompactFileName);
                    return sb.ToString();
                }
                return null;
            }
        }
        public static MediaPath Parse(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return Empty;
            string filename = Path.GetFileName(str);
            if (string.IsNullOrWhiteSpace(filename)) return Empty;
            string subdir = CommonProc.ExcludeSeparator(CommonProc.ExtractPath(str, true));//фильтрация пути
            if (string.IsNullOrWhiteSpace(subdir)) return Empty;
            // Splits at the last separator, so the root is everything before the final folder and
            // the subpath is just that final folder.
            int li = subdir.LastIndexOf(Path.DirectorySeparatorChar);
            if (li == -1) return Empty;//в пути одна папка
            string root = subdir.Substring(0, li);//D:\MEDIA
            string subpath = null;
            int index = root.Length + 1;
            // When the last separator is the final character, no folder follows it and SubPath
            // stays null.
            if (index < subdir.Length)
            {
                subpath = subdir.Substring(index);//Например NI02\UID\PatientID
            }
            return new MediaPath(root, subpath, filename);
        }
        public MediaPath GenerateSpawnedFileName(bool Temporary)
        {
            if (!IsValid) return Empty;
            // Assigning this struct copies it, so the returned value gets the new name while this
            // instance is left as it was.
            MediaPath sample = this;
            string filename = Path.GetFileNameWithoutExtension(sample.CompactFileName);
            string ext = "";
            if (Temporary)
            {
                ext = ".tmp";
            }
            else
            {
                ext = Path.GetExtension(sample.CompactFileName);
            }
            // Text from the first underscore on is dropped, so spawning from an already spawned
            // name like A_00001234.avi gives A_ plus a fresh suffix rather than stacking suffixes.
            int cutindex = filename.IndexOf("_");
            if (cutindex != -1)
            {
                filename = filename.Substring(0, cutindex);
            }
            string filenamefull = null;
            string fn = null;
            while (filenamefull == null || File.Exists(filenamefull))
            {
                // X8 pads to eight hex digits, so a random 0x1F0 becomes 000001F0.
                string rnd = CommonProc.GetRandom(0x10000).ToString("X8");
                fn = string.Format("{0}_{1}{2}", filename, rnd, ext);
                filenamefull = CommonProc.IncludeSeparator(BasePath) + fn;
                
            }
            sample.CompactFileName = fn;
            return sample;
        }
        /// <summary>
        /// Parts are joined with two spaces, and null parts show as nothing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(RootPath);
            sb.Append("  ");
            sb.Append(SubPath);
            sb.Append("  ");
            sb.Append(CompactFileName);
            return sb.ToString();
        }
    }
}
