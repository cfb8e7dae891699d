namespace Ralvidor.CommonData {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonStrings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ralvidor.CommonData.CommonStrings", typeof(CommonStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AgePostfix_GOD {
            get {
                return ResourceManager.GetString("AgePostfix_GOD", resourceCulture);
            }
        }
        
        public static string AgePostfix_GODA {
            get {
                return ResourceManager.GetString("AgePostfix_GODA", resourceCulture);
            }
        }
        
        public static string AgePostfix_LET {
            get {
                return ResourceManager.GetString("AgePostfix_LET", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на месяцев.
        /// </summary>
        public static string AgePostfix_Mounths {
            get {
                return ResourceManager.GetString("AgePostfix_Mounths", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на недель.
        /// </summary>
        public static string AgePostfix_Weeks {
            get {
                return ResourceManager.GetString("AgePostfix_Weeks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1539.
        /// </summary>
        public static string Artifact {
            get {
                return ResourceManager.GetString("Artifact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %3043 .
        /// </summary>
        public static string BPM {
            get {
                return ResourceManager.GetString("BPM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %2301.
        /// </summary>
        public static string Bytes_short {
            get {
                return ResourceManager.GetString("Bytes_short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1303.
        /// </summary>
        public static string Cm {
            get {
                return ResourceManager.GetString("Cm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коментарий :....
        /// </summary>
        public static string Comment_Label {
            get {
                return ResourceManager.GetString("Comment_Label", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить.
        /// </summary>
        public static string Common_Abort {
            get {
                return ResourceManager.GetString("Common_Abort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все файлы|*.*.
        /// </summary>
        public static string Common_AllFiles_Mask {
            get {
                return ResourceManager.GetString("Common_AllFiles_Mask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы зеркала мозга (*.mrp,*.7pt,*.mrpx,*.7ptx)|*.mrp;*.7pt;*.mrpx;*.7ptx.
        /// </summary>
        public static string Common_AllSupportedFiles_Mask {
            get {
                return ResourceManager.GetString("Common_AllSupportedFiles_Mask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Применить.
        /// </summary>
        public static string Common_Apply {
            get {
                return ResourceManager.GetString("Common_Apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание.
        /// </summary>
        public static string Common_Attention {
            get {
                return ResourceManager.GetString("Common_Attention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среднее.
        /// </summary>
        public static string Common_Average {
            get {
                return ResourceManager.GetString("Common_Average", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить.
        /// </summary>
        public static string Common_Cancel {
            get {
                return ResourceManager.GetString("Common_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Клонирование файла ....
        /// </summary>
        public static string Common_CloningFile {
            get {
                return ResourceManager.GetString("Common_CloningFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string Common_Close {
            get {
                return ResourceManager.GetString("Common_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продолжить?.
        /// </summary>
        public static string Common_Continue {
            get {
                return ResourceManager.GetString("Common_Continue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конвертировать.
        /// </summary>
        public static string Common_Convert {
            get {
                return ResourceManager.GetString("Common_Convert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Копия.
        /// </summary>
        public static string Common_CopyOf {
            get {
                return ResourceManager.GetString("Common_CopyOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Копировать в буфер обмена.
        /// </summary>
        public static string Common_CopyToClipboard {
            get {
                return ResourceManager.GetString("Common_CopyToClipboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Готово .
        /// </summary>
        public static string Common_Finish {
            get {
                return ResourceManager.GetString("Common_Finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проигнорировать.
        /// </summary>
        public static string Common_Ignore {
            get {
                return ResourceManager.GetString("Common_Ignore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Далее.
        /// </summary>
        public static string Common_Next {
            get {
                return ResourceManager.GetString("Common_Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет.
        /// </summary>
        public static string Common_No {
            get {
                return ResourceManager.GetString("Common_No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %5316.
        /// </summary>
        public static string Common_Off {
            get {
                return ResourceManager.GetString("Common_Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OK.
        /// </summary>
        public static string Common_OK {
            get {
                return ResourceManager.GetString("Common_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %5315.
        /// </summary>
        public static string Common_On {
            get {
                return ResourceManager.GetString("Common_On", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вставить из буфера обмена.
        /// </summary>
        public static string Common_PasteClipboard {
            get {
                return ResourceManager.GetString("Common_PasteClipboard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Назад.
        /// </summary>
        public static string Common_Prev {
            get {
                return ResourceManager.GetString("Common_Prev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закончить .
        /// </summary>
        public static string Common_Quit {
            get {
                return ResourceManager.GetString("Common_Quit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сбросить.
        /// </summary>
        public static string Common_Reset {
            get {
                return ResourceManager.GetString("Common_Reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Повторить.
        /// </summary>
        public static string Common_Retry {
            get {
                return ResourceManager.GetString("Common_Retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать все .
        /// </summary>
        public static string Common_SelectAll {
            get {
                return ResourceManager.GetString("Common_SelectAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тестовый сигнал.
        /// </summary>
        public static string Common_TestSignal {
            get {
                return ResourceManager.GetString("Common_TestSignal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Да.
        /// </summary>
        public static string Common_Yes {
            get {
                return ResourceManager.GetString("Common_Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на И.
        /// </summary>
        public static string Conclusion_And {
            get {
                return ResourceManager.GetString("Conclusion_And", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1514.
        /// </summary>
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %5223.
        /// </summary>
        public static string dB {
            get {
                return ResourceManager.GetString("dB", resourceCulture);
            }
        }
        
        public static string Epoch {
            get {
                return ResourceManager.GetString("Epoch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск .
        /// </summary>
        public static string Find {
            get {
                return ResourceManager.GetString("Find", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Частота .
        /// </summary>
        public static string Frequency {
            get {
                return ResourceManager.GetString("Frequency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гига.
        /// </summary>
        public static string Giga {
            get {
                return ResourceManager.GetString("Giga", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Гц.
        /// </summary>
        public static string Herz {
            get {
                return ResourceManager.GetString("Herz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1513.
        /// </summary>
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на GND-REF.
        /// </summary>
        public static string Impedance_GND_REF {
            get {
                return ResourceManager.GetString("Impedance_GND_REF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1302.
        /// </summary>
        public static string Inch {
            get {
                return ResourceManager.GetString("Inch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начало интервала.
        /// </summary>
        public static string Interval_Start {
            get {
                return ResourceManager.GetString("Interval_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конец интервала.
        /// </summary>
        public static string Interval_Stop {
            get {
                return ResourceManager.GetString("Interval_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кило.
        /// </summary>
        public static string Kilo {
            get {
                return ResourceManager.GetString("Kilo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вручную (%1).
        /// </summary>
        public static string Manual {
            get {
                return ResourceManager.GetString("Manual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мега.
        /// </summary>
        public static string Mega {
            get {
                return ResourceManager.GetString("Mega", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запись на карту памяти.
        /// </summary>
        public static string MemoryCardRecording {
            get {
                return ResourceManager.GetString("MemoryCardRecording", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на микро.
        /// </summary>
        public static string Micro {
            get {
                return ResourceManager.GetString("Micro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на милли.
        /// </summary>
        public static string Milli {
            get {
                return ResourceManager.GetString("Milli", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на минуту.
        /// </summary>
        public static string Minute {
            get {
                return ResourceManager.GetString("Minute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1302.
        /// </summary>
        public static string Mm {
            get {
                return ResourceManager.GetString("Mm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %3524.
        /// </summary>
        public static string mmPerSec {
            get {
                return ResourceManager.GetString("mmPerSec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мониторинг.
        /// </summary>
        public static string Monitoring {
            get {
                return ResourceManager.GetString("Monitoring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дополнительный цвет.
        /// </summary>
        public static string MoreColorsButton {
            get {
                return ResourceManager.GetString("MoreColorsButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на нано.
        /// </summary>
        public static string Nano {
            get {
                return ResourceManager.GetString("Nano", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет данных.
        /// </summary>
        public static string NoData {
            get {
                return ResourceManager.GetString("NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет.
        /// </summary>
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %5316.
        /// </summary>
        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1534.
        /// </summary>
        public static string Ohm {
            get {
                return ResourceManager.GetString("Ohm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полосовой фильтр.
        /// </summary>
        public static string Param_BandFilter {
            get {
                return ResourceManager.GetString("Param_BandFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПФ1.
        /// </summary>
        public static string Param_BandFilter_Short {
            get {
                return ResourceManager.GetString("Param_BandFilter_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФВЧ.
        /// </summary>
        public static string Param_HFF {
            get {
                return ResourceManager.GetString("Param_HFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %3076; %3075.
        /// </summary>
        public static string Param_HFF_Short {
            get {
                return ResourceManager.GetString("Param_HFF_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФНЧ.
        /// </summary>
        public static string Param_LFF {
            get {
                return ResourceManager.GetString("Param_LFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %3078; %3077.
        /// </summary>
        public static string Param_LFF_Short {
            get {
                return ResourceManager.GetString("Param_LFF_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Режекторный фильтр.
        /// </summary>
        public static string Param_Notch {
            get {
                return ResourceManager.GetString("Param_Notch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чувствительность.
        /// </summary>
        public static string Param_Sensitivity {
            get {
                return ResourceManager.GetString("Param_Sensitivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1565.
        /// </summary>
        public static string Param_Sensitivity_Short {
            get {
                return ResourceManager.GetString("Param_Sensitivity_Short", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1564.
        /// </summary>
        public static string Param_Speed {
            get {
                return ResourceManager.GetString("Param_Speed", resourceCulture);
            }
        }
        
        public static string Pat_Address_Name {
            get {
                return ResourceManager.GetString("Pat_Address_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возраст:.
        /// </summary>
        public static string Pat_Age_Name {
            get {
                return ResourceManager.GetString("Pat_Age_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на .
        /// </summary>
        public static string Pat_AlternateMediaPath {
            get {
                return ResourceManager.GetString("Pat_AlternateMediaPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Резус:.
        /// </summary>
        public static string Pat_Blood {
            get {
                return ResourceManager.GetString("Pat_Blood", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ОМС (№ амб. карты).
        /// </summary>
        public static string Pat_Code_Name {
            get {
                return ResourceManager.GetString("Pat_Code_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовые коэф.:.
        /// </summary>
        public static string Pat_Coeff {
            get {
                return ResourceManager.GetString("Pat_Coeff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Комментарий.
        /// </summary>
        public static string Pat_Comment_Name {
            get {
                return ResourceManager.GetString("Pat_Comment_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сопутств. заболевания.
        /// </summary>
        public static string Pat_DeceaseHistory_Name {
            get {
                return ResourceManager.GetString("Pat_DeceaseHistory_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагноз сопутств.:.
        /// </summary>
        public static string Pat_Diagnose_Name {
            get {
                return ResourceManager.GetString("Pat_Diagnose_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Направлен:.
        /// </summary>
        public static string Pat_Direction_Name {
            get {
                return ResourceManager.GetString("Pat_Direction_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не указано.
        /// </summary>
        public static string Pat_DiseaseHistoryText {
            get {
                return ResourceManager.GetString("Pat_DiseaseHistoryText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата рождения.
        /// </summary>
        public static string Pat_DOB_Name {
            get {
                return ResourceManager.GetString("Pat_DOB_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Врач:.
        /// </summary>
        public static string Pat_Doctor_Name {
            get {
                return ResourceManager.GetString("Pat_Doctor_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диастолическое .
        /// </summary>
        public static string Pat_DPressure {
            get {
                return ResourceManager.GetString("Pat_DPressure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата регистрации:.
        /// </summary>
        public static string Pat_ExamDate_Name {
            get {
                return ResourceManager.GetString("Pat_ExamDate_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Комментарий регистрации.
        /// </summary>
        public static string Pat_ExaminationComment {
            get {
                return ResourceManager.GetString("Pat_ExaminationComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Описание регистрации.
        /// </summary>
        public static string Pat_ExaminationDesc {
            get {
                return ResourceManager.GetString("Pat_ExaminationDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID регистрации.
        /// </summary>
        public static string Pat_ExaminationGUID {
            get {
                return ResourceManager.GetString("Pat_ExaminationGUID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер регистрации.
        /// </summary>
        public static string Pat_ExaminationID {
            get {
                return ResourceManager.GetString("Pat_ExaminationID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Название обследования.
        /// </summary>
        public static string Pat_ExamName_Name {
            get {
                return ResourceManager.GetString("Pat_ExamName_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время регистрации.
        /// </summary>
        public static string Pat_ExamTime_Name {
            get {
                return ResourceManager.GetString("Pat_ExamTime_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расположение файла.
        /// </summary>
        public static string Pat_FileLocation {
            get {
                return ResourceManager.GetString("Pat_FileLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пол.
        /// </summary>
        public static string Pat_Gender_Name {
            get {
                return ResourceManager.GetString("Pat_Gender_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Рост:.
        /// </summary>
        public static string Pat_Height {
            get {
                return ResourceManager.GetString("Pat_Height", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Место работы.
        /// </summary>
        public static string Pat_Job_Name {
            get {
                return ResourceManager.GetString("Pat_Job_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Медкарта:.
        /// </summary>
        public static string Pat_MedicalCard {
            get {
                return ResourceManager.GetString("Pat_MedicalCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фамилия, имя, отчество .
        /// </summary>
        public static string Pat_Name_Name {
            get {
                return ResourceManager.GetString("Pat_Name_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &lt;Имя не указано&gt;.
        /// </summary>
        public static string Pat_Name_NotSet {
            get {
                return ResourceManager.GetString("Pat_Name_NotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отделение.
        /// </summary>
        public static string Pat_Organization {
            get {
                return ResourceManager.GetString("Pat_Organization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серия:.
        /// </summary>
        public static string Pat_Passport_Name {
            get {
                return ResourceManager.GetString("Pat_Passport_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID пациента.
        /// </summary>
        public static string Pat_PatientID {
            get {
                return ResourceManager.GetString("Pat_PatientID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон:.
        /// </summary>
        public static string Pat_Phone_Name {
            get {
                return ResourceManager.GetString("Pat_Phone_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диагноз основной.
        /// </summary>
        public static string Pat_PrimDiagnose_Name {
            get {
                return ResourceManager.GetString("Pat_PrimDiagnose_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Должность.
        /// </summary>
        public static string Pat_Profession_Name {
            get {
                return ResourceManager.GetString("Pat_Profession_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Зарезервировано для пациента:.
        /// </summary>
        public static string Pat_Reserved_Name {
            get {
                return ResourceManager.GetString("Pat_Reserved_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Систолическое.
        /// </summary>
        public static string Pat_SPressure {
            get {
                return ResourceManager.GetString("Pat_SPressure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возраст не указан.
        /// </summary>
        public static string Pat_UnknownAge {
            get {
                return ResourceManager.GetString("Pat_UnknownAge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неизвестный пациент.
        /// </summary>
        public static string Pat_UnknownPatient {
            get {
                return ResourceManager.GetString("Pat_UnknownPatient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вес:.
        /// </summary>
        public static string Pat_Weight {
            get {
                return ResourceManager.GetString("Pat_Weight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пауза.
        /// </summary>
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Период.
        /// </summary>
        public static string Period {
            get {
                return ResourceManager.GetString("Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пета.
        /// </summary>
        public static string Peta {
            get {
                return ResourceManager.GetString("Peta", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на пико.
        /// </summary>
        public static string Piko {
            get {
                return ResourceManager.GetString("Piko", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество листов.
        /// </summary>
        public static string PrintPages {
            get {
                return ResourceManager.GetString("PrintPages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Осталось .
        /// </summary>
        public static string Progress_Left {
            get {
                return ResourceManager.GetString("Progress_Left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пройдено.
        /// </summary>
        public static string Progress_Passed {
            get {
                return ResourceManager.GetString("Progress_Passed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1513.
        /// </summary>
        public static string Sec {
            get {
                return ResourceManager.GetString("Sec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выводить на страницу.
        /// </summary>
        public static string SecPerPage {
            get {
                return ResourceManager.GetString("SecPerPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Симуляция.
        /// </summary>
        public static string Simulation {
            get {
                return ResourceManager.GetString("Simulation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тера.
        /// </summary>
        public static string Tera {
            get {
                return ResourceManager.GetString("Tera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пропуск такта.
        /// </summary>
        public static string TickMiss {
            get {
                return ResourceManager.GetString("TickMiss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расположить по горизонтали.
        /// </summary>
        public static string ToolTipCombH {
            get {
                return ResourceManager.GetString("ToolTipCombH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расположить по вертикали.
        /// </summary>
        public static string ToolTipCombV {
            get {
                return ResourceManager.GetString("ToolTipCombV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отображение маркеров.
        /// </summary>
        public static string ToolTipMarkers {
            get {
                return ResourceManager.GetString("ToolTipMarkers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Измерить.
        /// </summary>
        public static string ToolTipMeasure {
            get {
                return ResourceManager.GetString("ToolTipMeasure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет данных.
        /// </summary>
        public static string ToolTipMeasure_NoData {
            get {
                return ResourceManager.GetString("ToolTipMeasure_NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сканировать.
        /// </summary>
        public static string ToolTipScan {
            get {
                return ResourceManager.GetString("ToolTipScan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Остановить сканирования.
        /// </summary>
        public static string ToolTipScan_None {
            get {
                return ResourceManager.GetString("ToolTipScan_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1302/%1513.
        /// </summary>
        public static string TrendScale_CMPerHour {
            get {
                return ResourceManager.GetString("TrendScale_CMPerHour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1513/%1303.
        /// </summary>
        public static string TrendScale_TimePerCM {
            get {
                return ResourceManager.GetString("TrendScale_TimePerCM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1535.
        /// </summary>
        public static string Volt {
            get {
                return ResourceManager.GetString("Volt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1308.
        /// </summary>
        public static string Volt_sqr {
            get {
                return ResourceManager.GetString("Volt_sqr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %5253.
        /// </summary>
        public static string Volt_sqrt {
            get {
                return ResourceManager.GetString("Volt_sqrt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1535/%1303.
        /// </summary>
        public static string VoltPerCm {
            get {
                return ResourceManager.GetString("VoltPerCm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на %1535/%1302.
        /// </summary>
        public static string VoltPermm {
            get {
                return ResourceManager.GetString("VoltPermm", resourceCulture);
            }
        }
    }
}
