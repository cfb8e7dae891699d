/*
 * Splits the group ID space into bit ranges and uses them to classify and generate IDs. Bits 0–3
 * hold standard groups, bits 4–19 electrode-related ones and bits 20–31 individual ones; 0 means
 * master and -1 means unknown. ElectrodeGroupManager and LeadGroupManager call GenerateID in a
 * loop until they get an ID they don't already hold. GetGroupHighlight blends a group colour into
 * a background colour.
 */
using System;
using System.Drawing;

namespace Ralvidor.CommonData.Composite
{
    /// <summary>
    /// Для удобства сделан класс  GroupCommon
    /// 
    /// В нем сосредоточены все функции группировки:
    /// - они освобождают отведения от проблем, связанных с распределением идентификационных номеров групп
    /// </summary>
    public static class GroupCommon
    {
        public const int DefaultGroup1ID = 1;
        public const int DefaultGroup2ID = 2;
        public const int DefaultGroup3ID = 3;
        public const int DefaultGroup4ID = 4;
        public const int DefaultGroupInd = 0x100000;
        public const int DefaultGroupCommutation = 0x10;
        public const int DefaultGroupMaster = 0;
        public const uint GroupIDIndividualMask = 0xfff00000;
        public const uint GroupIDElectrodeRelatedMask = 0x000ffff0;
        public const uint GroupIDStandardMask = 0x0000000f;

        public static bool IsUnknown(int GroupID)
        {
            return (GroupID == -1);
        }

        public static bool IsMaster(int GroupID)
        {
            return (GroupID == 0);
        }

        public static bool IsStandard(int GroupID)
        {
            // An int combined with a uint mask is promoted to long, so the result is never
            // negative and "> 0" is true whenever any mask bit is set, even for negative IDs.
            return ((GroupID & GroupIDStandardMask) > 0);
        }

        public static bool IsElectrodeRelated(int GroupID)
        {
            return ((GroupID & GroupIDElectrodeRelatedMask) > 0);
        }

        public static bool IsIndividual(int GroupID)
        {
            return ((GroupID & GroupIDIndividualMask) > 0);
        }

        /// <summary>
        /// Генерирует ID группы
        /// </summary>
        /// <param name="type"></param>
        public static int GenerateID(GroupCommonType type)
        {
            Random rand = new Random();
            // Random.Next excludes its bound, so baseID stays below 0x7ffffff and uses at most 27
            // bits.
            int baseID = rand.Next(0x7ffffff);
            switch (type)
            {
                case GroupCommonType.Standard:
                    // Gives 1 to 15. For baseID 0x1234567 (19088743), the remainder by 15 is 13,
                    // so the ID is 14.
                    return (int)(baseID % GroupIDStandardMask) + 1;
                case GroupCommonType.ElectrodeRelated:
                    // Keeps bits 5–19, because the commutation bit 0x10 is cleared. 0x1234567
                    // gives 0x34560, and a result of 0 is possible.
                    return (int)(baseID & GroupIDElectrodeRelatedMask & ~(uint)DefaultGroupCommutation);
                case GroupCommonType.Individual:
                    // Keeps bits 21–26 after clearing 0x100000, so 0x1234567 gives 0x1200000. A
                    // generated ID never carries the bit of DefaultGroupInd.
                    return (int)(baseID & GroupIDIndividualMask & ~(uint)DefaultGroupInd);
                default: break;
            }
            // Master and Unknown fall through to here and get the low four bits, 0 to 15.
            return (int)(baseID & GroupIDStandardMask);
        }

        /// <summary>
        /// возвращает типы (см. определение)
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static GroupCommonType GetGroupCommonType(int groupID)
        {
            if (groupID == 0) return GroupCommonType.Master;
            if (groupID == -1) return GroupCommonType.Unknown;

            // Ranges are tested from the highest bits down, so 0x100010 is Individual and any
            // negative ID other than -1 is Individual too.
            if ((groupID & GroupIDIndividualMask) > 0) return GroupCommonType.Individual;
            if ((groupID & GroupIDElectrodeRelatedMask) > 0) return GroupCommonType.ElectrodeRelated;
            if ((groupID & GroupIDStandardMask) > 0) return GroupCommonType.Standard;

            return GroupCommonType.Unknown;
        }

        /// <param name="backcolor">оригинальный цвет подложки</param>
        /// <param name="groupColor">цвет, обозначающий группу</param>
        /// <returns>возвращает цвет, обозначающий выделенную указанную группу</returns>
        public static Color GetGroupHighlight(Color backcolor, Color groupColor)
        {
            // Setting the top byte makes the highlight opaque, whatever the blend returns.
            Color hlt = Color.FromArgb((int)((GraphicUtility.GetDissolveColor((uint)backcolor.ToArgb(), (uint)groupColor.ToArgb(), 85, false)
                | 0xff000000)));
            return hlt;
        }
    }
}
