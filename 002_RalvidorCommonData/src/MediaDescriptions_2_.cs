using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Basic video switcher, video with sound, video player without timer, slide show, video player
    /// </summary>
    [XmlType("ParamsMediaSwitcher")]
    public class PresenterParametersMediaSwitcher : PresenterParametersFileList2
    {
        /// <summary>Volume From vertical slider: avail, value</summary>
        [XmlAttribute]
        public int VolumeFrom_fixed;

        /// <summary>Volume To vertical slider: avail, value</summary>
        [XmlAttribute(AttributeName = "VolumeTo")]
        public int VolumeTo = 70;

        /// <summary>three checkboxes instead of one; poisk-game video and audio, resting with pictures</summary>
        [XmlAttribute(AttributeName = "SupportsTitle")]
        public bool SupportsTitle = true;

        /// <summary>ditto; audio, picture sets</summary>
        [XmlAttribute(AttributeName = "SupportsRest")]
        public bool SupportsRest = true;

        // Audio section

        /// <summary>Mode for the advanced auio handling</summary>
        [XmlAttribute(AttributeName = "AudioMode")]
        public AudioControlMode AudioMode;

        /// <summary>ID of the web-player transition effect for volume</summary>
        [XmlAttribute(AttributeName = "AudioEffect")]
        public int AudioEffectID;

        // Picture section

        /// <summary>Fade From verticla slider: avail, value</summary>
        [XmlAttribute(AttributeName = "FadeFrom")]
        public int FadeFrom;

        /// <summary>Fade To verticla slider: avail, value</summary>
        [XmlAttribute(AttributeName = "FadeTo")]
        public int FadeTo = 90;

        /// <summary>ID of the web-player transition effect for transparency</summary>
        [XmlAttribute(AttributeName = "PictureEffect")]
        public int PictureEffectID;

        //==================================================================

        /// <summary>set fixed checkboxes setting, configure lists</summary>
        /// <param name="PType"></param>
        protected override void SetMandatory(BioFeedbackPresenterType PType) //virtual 
        {
            // Flags drive which playlists survive validation; with None, the base FileList
            // validation drops any picture and audio playlists for this type.
            Flags = PresenterSettingsFlags.None; //irrelevant
            SecondaryFlags = PresenterSettingsFlags.None;

            // Validate calls SetMandatory every time, so these audio and effect values are forced
            // back on each validation and only SetDefaults can change them in between.
            AudioMode = AudioControlMode.None;
            AudioEffectID = 0;
            PictureEffectID = 0;
        }

        /// <summary>set default parameter values</summary>
        /// <param name="PType"></param>
        public override void SetDefaults(BioFeedbackPresenterType PType) //virtual 
        {
            // The base defaults run first, so the fade and volume values set here override
            // anything the base class assigns.
            base.SetDefaults(PType);

            FadeFrom = 60;
            FadeTo = 90;
            VolumeFrom_fixed = 0;
            VolumeTo = 20;

            // Playlists may be null when the flags disabled them, so each one is checked before
            // its mode is changed.
            if (AudioPlayList != null)
            {
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            }

            if (SecondaryAudioPlayList != null)
            {
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            }

            // These values only hold until the next Validate, because SetMandatory in this class
            // resets them to None and zero.
            AudioMode = AudioControlMode.VolumeFade;
            AudioEffectID = 2;
            PictureEffectID = 0;
        }

        /// <summary>Validation, not related to checkboxes</summary>
        /// <param name="PType"></param>
        /// <returns></returns>
        public override bool Validate(BioFeedbackPresenterType PType) //virtual 
        {
            // The clamps run before base validation, so any SetMandatory override reached through
            // the base call never sees values outside the 0..100 range.
            ValidateVideoFactor();
            ValidateAudioFactor();
            return base.Validate(PType);
        }

        /// <summary>audio factor value validation</summary>
        public void ValidateAudioFactor()
        {
            //VolumeFrom
            if (VolumeTo < 0)
            {
                // VolumeFrom_fixed and VolumeTo are clamped separately into 0..100; nothing here
                // keeps From at or below To.
                VolumeTo = 0;
            }

            if (VolumeFrom_fixed < 0)
            {
                VolumeFrom_fixed = 0;
            }

            if (VolumeTo > 100)
            {
                VolumeTo = 100;
            }

            if (VolumeFrom_fixed > 100)
            {
                VolumeFrom_fixed = 100;
            }
        }

        /// <summary>video factor value validation</summary>
        public void ValidateVideoFactor()
        {
            //FadeTo
            if (FadeTo < 0)
            {
                // FadeFrom and FadeTo are clamped separately into 0..100, for example -5 becomes 0
                // and 130 becomes 100; their order is not enforced.
                FadeTo = 0;
            }

            if (FadeFrom < 0)
            {
                FadeFrom = 0;
            }

            if (FadeTo > 100)
            {
                FadeTo = 100;
            }

            if (FadeFrom > 100)
            {
                FadeFrom = 100;
            }
        }
    }

    /// <summary>
    /// Game settings -- basic settings without palyist settings
    /// </summary>
    [XmlType("ParamsGame")]
    public class PresenterParametersGame : PresenterParametersMediaSwitcher
    {
        /// <summary>for game only; restart enabled control</summary>
        [XmlAttribute(AttributeName = "RestartEnabled")]
        public bool ResetEnabled = true;

        /// <summary>for game only; difficulty control</summary>
        [XmlIgnore]
        public bool DifficultySupported = true;

        /// <summary>
        /// Not serialized; SetMandatory sets it on every validation from the presenter type.
        /// </summary>
        [XmlIgnore]
        public bool AudioSFXVolumeSupported = true;

        /// <summary>factor gauge mode</summary>
        [XmlAttribute(AttributeName = "FactorGauge")]
        public int FactorGaugeMode = 1;

        /// <summary>
        /// These bounds are compile-time constants used by ValidateDifficulty; the XmlIgnore
        /// attribute has no effect on a const.
        /// </summary>
        [XmlIgnore]
        public const int DifficultyMin = 0;

        [XmlIgnore]
        public const int DifficultyMax = 1000;

        [XmlIgnore]
        public const int DifficultyDefault = 200;

        /// <summary>
        /// Starts at DifficultyDefault (200) from the constructor, while SetDefaults lowers it to
        /// 100.
        /// </summary>
        [XmlAttribute(AttributeName = "Difficulty")]
        public int Difficulty;

        /// <summary>
        /// SFX volume uses a 0..1000 scale, unlike the 0..100 volume of the media switcher.
        /// </summary>
        [XmlIgnore]
        public const int VolumeMin = 0;

        [XmlIgnore]
        public const int VolumeMax = 1000;

        public PresenterParametersGame()
        {
            Difficulty = DifficultyDefault;
        }

        /// <summary>mandatory parameters; not visible from the GUI</summary>
        /// <param name="PType"></param>
        protected override void SetMandatory(BioFeedbackPresenterType PType) //virtual 
        {
            // ZukorGame shares this parameter class with Game but uses the primary flags as its
            // secondary flags and hides difficulty, SFX volume and restart.
            if (PType == BioFeedbackPresenterType.ZukorGame)
            {
                Flags = PresenterSettingsFlags.AudioEnabled | PresenterSettingsFlags.AudioSelectEnabled;
                SecondaryFlags = Flags;
                DifficultySupported = false;
                AudioSFXVolumeSupported = false;
                ResetEnabled = false;
            }
            else
            {
                Flags = PresenterSettingsFlags.AudioEnabled | PresenterSettingsFlags.AudioSelectEnabled;
                SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled | PresenterSettingsFlags.TransparentRest;
                DifficultySupported = true;
                AudioSFXVolumeSupported = true;
                ResetEnabled = true;
            }

            // Audio control is forced off for games, overriding the VolumeFade value set in the
            // base SetDefaults on the next validation.
            AudioMode = AudioControlMode.None;
            AudioEffectID = 0;
            PictureEffectID = 0;
        }

        /// <summary>Default parameters</summary>
        /// <param name="PType"></param>
        public override void SetDefaults(BioFeedbackPresenterType PType) //virtual 
        {
            // The base sets the media switcher defaults first; the game values below then replace
            // the shared ones.
            base.SetDefaults(PType);

            Difficulty = 100;
            Volume = 500;
            Mute = false;

            if (AudioPlayList != null)
            {
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            }

            //to fix non picture secondaty switcher issue
            if (SecondaryPicturePlayList != null)
            {
                SecondaryPicturePlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
                // The secondary picture list is kept active while the secondary audio list is
                // deactivated, so the secondary switcher runs with pictures only.
                SecondaryPicturePlayList.Active = true;
            }

            //to fix non audio secondaty switcher issue
            if (SecondaryAudioPlayList != null)
            {
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
                SecondaryAudioPlayList.Active = false;
            }
        }

        /// <summary>Validation, not related to checkboxes</summary>
        /// <param name="PType"></param>
        /// <returns></returns>
        public override bool Validate(BioFeedbackPresenterType PType) //virtual 
        {
            // Difficulty and volume are clamped before the base class validates, so the playlist
            // and flag checks run on values already in range.
            ValidateDifficulty();
            ValidateVolume();
            return base.Validate(PType);
        }

        /// <summary>difficulty factor value validation</summary>
        public void ValidateDifficulty()
        {
            if (Difficulty < DifficultyMin)
            {
                Difficulty = DifficultyMin;
            }

            if (Difficulty > DifficultyMax)
            {
                Difficulty = DifficultyMax;
            }
        }

        //SFX volume factor validation
        [XmlAttribute(AttributeName = "Volume")]
        public int Volume = 500;
        /// <summary>
        /// Volume and Mute are declared here but are set by SetDefaults and clamped by
        /// ValidateVolume above.
        /// </summary>
        [XmlAttribute(AttributeName = "Mute")]
        public bool Mute;

        /// <summary>SFX volume factor value validation</summary>
        public void ValidateVolume()
        {
            // For example, -10 becomes 0 and 1500 becomes 1000.
            if (Volume < VolumeMin)
            {
                Volume = VolumeMin;
            }

            if (Volume > VolumeMax)
            {
                Volume = VolumeMax;
            }
        }
    }

    /// <summary>
    /// Slide show settings -- basic settings without palyist settings
    /// </summary>
    [XmlType("ParamsSlideShow")]
    public class PresenterParametersSlideShow : PresenterParametersMediaSwitcher
    {
        /// <summary>mandatory parameters; not visible from the GUI</summary>
        /// <param name="PType"></param>
        protected override void SetMandatory(BioFeedbackPresenterType PType) //virtual 
        {
            // Slide shows enable the effects and sliders for both audio and picture; AudioMode and
            // the effect IDs keep the values the base SetMandatory assigned.
            Flags = PresenterSettingsFlags.AudioAndPictureSelectEnabled |
                PresenterSettingsFlags.AudioEffect |
                PresenterSettingsFlags.AudioVerticalSlider |
                PresenterSettingsFlags.PictureEffect |
                PresenterSettingsFlags.PictureVerticalSlider;
            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled;
        }

        /// <summary>Default parameters</summary>
        /// <param name="PType"></param>
        public override void SetDefaults(BioFeedbackPresenterType PType) //virtual 
        {
            base.SetDefaults(PType);

            if (AudioPlayList != null)
            {
                AudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            }

            if (SecondaryAudioPlayList != null)
            {
                SecondaryAudioPlayList.Mode = PresenterPlayListCustomizationMode.Disabled;
            }
        }
    }

    /// <summary>
    ///  tilt game via the "screen fader" player
    /// </summary>
    [XmlType("ParamsScreenFader")]
    public class PresenterParametersScreenFader : PresenterParametersMediaSwitcher
    {
        /// <summary>
        /// This Mute hides no base member here, so it is serialized as its own attribute on
        /// ParamsScreenFader.
        /// </summary>
        [XmlAttribute]
        public bool Mute;
        [XmlAttribute]
        public string DisplayId = "";
        [XmlAttribute]
        public string AudioId = "";

        /// <summary>mandatory parameters; not visible from the GUI</summary>
        /// <param name="PType"></param>
        protected override void SetMandatory(BioFeedbackPresenterType PType) //virtual 
        {
            // Unlike the base media switcher, this type enables picture and audio, so the playlist
            // validation keeps and creates both lists.
            Flags = PresenterSettingsFlags.PictureEnabled | PresenterSettingsFlags.PictureVerticalSlider
                | PresenterSettingsFlags.AudioEnabled | PresenterSettingsFlags.AudioVerticalSlider;
            SecondaryFlags = PresenterSettingsFlags.AudioAndPictureSelectEnabled | PresenterSettingsFlags.TransparentRest;

            // Forced on each validation, so the screen fader always uses volume fading with effect
            // ID 2.
            AudioMode = AudioControlMode.VolumeFade;
            AudioEffectID = 2;
            PictureEffectID = 0;            
        }
    }

    /// <summary>
    /// The select, effect and slider checks need the matching Enabled bit as well; a feature bit
    /// set alone reads as false.
    /// </summary>
    public static class PresenterSettingsFlagsExtentions
    {
        /// <summary>Picture enabled control</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool PictureEnabled(this PresenterSettingsFlags flags)
        {
            // The cast to UInt16 keeps only the low 16 bits, so this test covers only flag values
            // that fit in them.
            return (((UInt16)flags & (UInt16)PresenterSettingsFlags.PictureEnabled) > 0);
        }

        /// <summary>Audio enabled control</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool AudioEnabled(this PresenterSettingsFlags flags)
        {
            return (((UInt16)flags & (UInt16)PresenterSettingsFlags.AudioEnabled) > 0);
        }

        /// <summary>Picture select enabled</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool PictureSelectEnabled(this PresenterSettingsFlags flags)
        {
            PresenterSettingsFlags condition = PresenterSettingsFlags.PictureEnabled | PresenterSettingsFlags.PictureSelectEnabled;
            // Both bits must be set; for example, PictureSelectEnabled alone without
            // PictureEnabled returns false.
            return ((flags & condition) == condition);
        }

        /// <summary>Audio select enabled</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool AudioSelectEnabled(this PresenterSettingsFlags flags)
        {
            PresenterSettingsFlags condition = PresenterSettingsFlags.AudioEnabled | PresenterSettingsFlags.AudioSelectEnabled;
            return ((flags & condition) == condition);
        }

        /// <summary>Picture effect enabled</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool PictureEffectEnabled(this PresenterSettingsFlags flags)
        {
            PresenterSettingsFlags condition = PresenterSettingsFlags.PictureEnabled | PresenterSettingsFlags.PictureEffect;
            return ((flags & condition) == condition);
        }

        /// <summary>audio effect enabled</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool AudioEffectEnabled(this PresenterSettingsFlags flags)
        {
            PresenterSettingsFlags condition = PresenterSettingsFlags.AudioEnabled | PresenterSettingsFlags.AudioEffect;
            return ((flags & condition) == condition);
        }

        /// <summary>Picture slider enabled</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool PictureSliderEnabled(this PresenterSettingsFlags flags)
        {
            PresenterSettingsFlags condition = PresenterSettingsFlags.PictureEnabled | PresenterSettingsFlags.PictureVerticalSlider;
            return ((flags & condition) == condition);
        }

        /// <summary>AUdio slider enabled</summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public static bool AudioSliderEnabled(this PresenterSettingsFlags flags)
        {
            PresenterSettingsFlags condition = PresenterSettingsFlags.AudioEnabled | PresenterSettingsFlags.AudioVerticalSlider;
            return ((flags & condition) == condition);
        }
    }

}
