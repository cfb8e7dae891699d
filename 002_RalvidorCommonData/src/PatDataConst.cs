/*
 * Numeric codes for patient and examination fields, plus lookups that turn a code into a display
 * name. IsServiceID separates service codes from others by range and by a few fixed codes.
 * GetStardardPatientInfoName first tries the PatInfoID enum, handled by GetStardardPatInfoName,
 * and then the PatInfoIDEx enum. Names come from CommonStrings, fixed literals or empty strings.
 */
using System;

namespace Ralvidor.CommonData
{
    public class PatDataConst
    {
        /// <summary>
        /// IsServiceID tests _PatientID and _ExpertDoctorName and the code right after each, so
        /// changing either value shifts which codes count as service codes.
        /// </summary>
        public const uint _PatientID = 257;

        public const uint _DiseaseHistoryText = 258;
        public const uint _DeviceID = 260;
        public const uint _ExaminationSamplingFrequency = 271;
        public const uint _ExaminationID = 513;

        public const uint _ExaminationState = 514;

        public const uint _ExaminationDescription = 515;
        public const uint _PatientName_First = 769;
        public const uint _PatientName_Second = 770;
        public const uint _PatientName_Surname = 771;

        //ServiceID
        public const uint _ExaminationGUID = 3840;//String GUID
        public const uint _StampPictureFileMame = 4097;
        public const uint _DoctorSignaturePictureFileName = 4098;
        public const uint _ExpertDoctorName = 4099;
        public const uint _OrganizationName = 4100;
        public const uint _ProcessID = 4101;
        public const uint _AgeFormat = 4102;
        public const uint _AgeFormatEx = 4103;
        public const uint _DateFormatEx = 4104;
        public const uint _ResultConclusionPDFFileName = 4112;
        public const uint _ResultConclusionDOCFileName = 4113;
        public const uint _AlternateMediaPath = 4128;//реальный путь к файлу может отличаться от стандарта (WebEEG)

        /// <summary>
        /// 65536..131071
        /// </summary>
        public const uint _WebEEGCustomRangeStart = 65536;
        public const uint _WebEEGCustomRangeStop = 131071;

        public static bool IsServiceID(uint id)
        {
            if (id < 100) return false;
            // The range check is half-open. Codes 65536 through 131070 are not service codes,
            // while 131071 itself falls through to the later checks and returns true.
            if (id >= _WebEEGCustomRangeStart && id < _WebEEGCustomRangeStop) return false;
            // Each named code and the one after it are excluded, so 257, 258, 4099 and 4100 return
            // false while 4101 returns true. Anything below 100 was already false.
            if ((id == _PatientID) || (id == _PatientID+1) || (id == _ExpertDoctorName) || (id == _ExpertDoctorName+1)) return false;
            return true;
        }

        public static string GetStardardPatientInfoName(uint Code, ExternalApplicationMode AppMode = ExternalApplicationMode.DataStudio)
        {
            // Codes defined in PatInfoID take priority, so a code present in both enums is named
            // from the PatInfoID list and never reaches the switch below.
            if (Enum.IsDefined(typeof(PatInfoID), Code))
            {
                return GetStardardPatInfoName((PatInfoID)Code);
            }
            // The cast itself cannot fail. A code defined in neither enum reaches the default
            // case, and an undefined code C yields "[C]".
            var extendedCode = (PatInfoIDEx) Code;
            switch (extendedCode)
            {
                case PatInfoIDEx.PatientID:
                    return CommonStrings.Pat_PatientID;
                case PatInfoIDEx.ExaminationID:
                    return CommonStrings.Pat_ExaminationID;
                case PatInfoIDEx.ExaminationGUID:
                    return CommonStrings.Pat_ExaminationGUID; 
                case PatInfoIDEx.ExaminationDescription:
                    return CommonStrings.Pat_ExaminationDesc;
                case PatInfoIDEx.AlternateMediaPath:
                    return CommonStrings.Pat_AlternateMediaPath;
                case PatInfoIDEx.ProcessId:
                    return "ProcessID";//организация удаленного клиента
                case PatInfoIDEx.DeviceID:
                    return "DeviceID";//DSP.v2
                case PatInfoIDEx.DiseaseHistoryText:
                    return CommonStrings.Pat_DiseaseHistoryText;

                // In WebEEG mode the organization label is empty; other modes get the
                // CommonStrings text.
                case PatInfoIDEx.OrganizationName:
                    string organizationName = string.Empty;
                    if (AppMode != ExternalApplicationMode.WebEEG)
                    {
                        organizationName = CommonStrings.Pat_Organization;
                    }
                    return organizationName;
                // These codes map to an empty name, so callers get no label for them.
                case PatInfoIDEx.ExpertDoctorName:
                    return string.Empty;
                case PatInfoIDEx.ResultConclusionDOCFileName:
                    return string.Empty;
                case PatInfoIDEx.ResultConclusionPDFFileName:
                    return string.Empty;
                case PatInfoIDEx.DoctorSignaturePictureFileName:
                    return string.Empty;
                case PatInfoIDEx.StampPictureFileMame:
                    return string.Empty;
                case PatInfoIDEx.AgeFormat:
                    return "AgeFormat";
                case PatInfoIDEx.AgeFormatEx:
                    return "AgeFormatEx";
                case PatInfoIDEx.DateFormat:
                    return "DateFormat";
                default:
                    return "["+Code.ToString()+"]";
            }

        }
        /// <summary>
        /// Unknown, and any code without a case, returns an empty string, unlike the bracketed
        /// fallback in the method above.
        /// </summary>
        public static string GetStardardPatInfoName(PatInfoID id)
        {
            switch (id)
            {
                case PatInfoID.Unknown:
                    return "";
                case PatInfoID.Name:
                    return CommonStrings.Pat_Name_Name;
                case PatInfoID.DOB:
                    return CommonStrings.Pat_DOB_Name;
                case PatInfoID.Gender:
                    return CommonStrings.Pat_Gender_Name;
                case PatInfoID.Code:
                    return CommonStrings.Pat_Code_Name;
                case PatInfoID.Address:
                    return CommonStrings.Pat_Address_Name;
                case PatInfoID.Phone:
                    return CommonStrings.Pat_Phone_Name;
                case PatInfoID.Job:
                    return CommonStrings.Pat_Job_Name;
                case PatInfoID.Passport:
                    return CommonStrings.Pat_Passport_Name;
                case PatInfoID.Direction:
                    return CommonStrings.Pat_Direction_Name;
                case PatInfoID.DeceaseHistory:
                    return CommonStrings.Pat_DeceaseHistory_Name;
                case PatInfoID.Profession:
                    return CommonStrings.Pat_Profession_Name;
                case PatInfoID.Reserved:
                    return CommonStrings.Pat_Reserved_Name;
                case PatInfoID.ExamName:
                    return CommonStrings.Pat_ExamName_Name;
                case PatInfoID.ExamDate:
                    return CommonStrings.Pat_ExamDate_Name;
                case PatInfoID.ExamTime:
                    return CommonStrings.Pat_ExamTime_Name;
                case PatInfoID.Age:
                    return CommonStrings.Pat_Age_Name;
                case PatInfoID.Diagnose:
                    return CommonStrings.Pat_Diagnose_Name;
                case PatInfoID.PrimDiagnose:
                    return CommonStrings.Pat_PrimDiagnose_Name;
                case PatInfoID.Comment:
                    return CommonStrings.Pat_Comment_Name;
                case PatInfoID.Doctor:
                    return CommonStrings.Pat_Doctor_Name;
                case PatInfoID.Height:
                    return CommonStrings.Pat_Height;
                case PatInfoID.Weight:
                    return CommonStrings.Pat_Weight;
                case PatInfoID.Coeff:
                    return CommonStrings.Pat_Coeff;
                case PatInfoID.Edist:
                    return "Edist";
                case PatInfoID.SPressure:
                    return CommonStrings.Pat_SPressure;
                case PatInfoID.DPressure:
                    return CommonStrings.Pat_DPressure;
                case PatInfoID.Blood:
                    return CommonStrings.Pat_Blood;
                case PatInfoID.FileLocation:
                    return CommonStrings.Pat_FileLocation;
                default:
                    return "";
            }
        }
    }
}
