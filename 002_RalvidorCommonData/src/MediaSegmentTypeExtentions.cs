/*
 * Maps media segment types to a file name prefix and an extension, and collects the distinct
 * extensions across all types. GetExtention is the single source for both the per-type extension
 * and the extension list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
    public static class MediaSegmentTypeExtentions
    {
        public static string GetPrefix(this MediaSegmentType type)
        {
            // Types not listed, VideoMOV and VideoMP4 among them, fall back to "M".
            string result = "M";
            switch (type)
            {
                case MediaSegmentType.Temporary:
                    result = "TMP";
                    break;
                case MediaSegmentType.VideoAVI: 
                case MediaSegmentType.VideoMKV:
                    result = "VID";
                    break;
                case MediaSegmentType.AudioSterio:
                case MediaSegmentType.AudioMonoLeft:
                case MediaSegmentType.AudioMonoRight:
                    result = "PCM";
                    break;
                case MediaSegmentType.Unknown:
                default:
                    break;
            }
            return result;
        }

        public static string GetExtention(this MediaSegmentType type)
        {
            // Unknown, and any value outside the listed cases, gives ".bin", so every path returns
            // a non-empty extension.
            string result = ".bin";
            switch (type)
            {
                case MediaSegmentType.Temporary:
                    result = ".tmp";
                    break;
                case MediaSegmentType.VideoAVI:
                    result = ".avi";
                    break;
                case MediaSegmentType.VideoMKV:
                    result = ".mkv";
                    break;
                case MediaSegmentType.VideoMOV:
                    result = ".mov";
                    break;
                case MediaSegmentType.VideoMP4:
                    result = ".mp4";
                    break;
                case MediaSegmentType.AudioSterio:
                case MediaSegmentType.AudioMonoLeft:
                case MediaSegmentType.AudioMonoRight:
                    result = ".wav";
                    break;
                case MediaSegmentType.Unknown:
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Walks every defined enum value regardless of the receiver, so the result is the same
        /// whichever value it is called on. The three audio types add ".wav" only once, and Unknown
        /// adds ".bin". The order follows the enum's value order.
        /// </summary>
        public static List<string> GetMediaExtentionList(this MediaSegmentType type)
        {
            List<string> list = new List<string>();
            foreach (var enumitem in Enum.GetValues(typeof(MediaSegmentType)))
            {
                string ext = GetExtention((MediaSegmentType)enumitem);
                if (!string.IsNullOrEmpty(ext) && !list.Contains(ext))
                {
                    list.Add(ext);
                }
            }
            return list;
        }
    }
}
