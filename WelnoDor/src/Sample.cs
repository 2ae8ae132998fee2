/*
 * Defines a small record for one vibration sample and a static catalog of the sample folders and
 * effect lists. Each Sample has an Id, a Description and a File name, and only Id and Description
 * are read by ToString. Samples keeps every value in static fields that are set up once per
 * process and can be changed, so code that edits a list or path changes it for every caller. The
 * demo list and the registered list are kept apart, and every Id in the two lists is different,
 * even where the descriptions repeat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace WelnoDor
{
    /// <summary>
    /// easy-used sample class to hold audio samples and its description
    /// </summary>
    public class Sample
    {
        /// <summary>
        /// Id is the file name without ".wav", as ToString shows. Id, not Description, identifies a
        /// sample, because several descriptions repeat.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Description is the first part of the ToString text and is used exactly as given, so the
        /// leading space in the demo list's first entry shows up in that text too.
        /// </summary>
        public string Description { get; set; }
        //sample name w/o extension
        public string File { get; set; }

        
        /// <summary>
        /// The text shows Id as the file name, even when File is set.
        /// </summary>
        public override string ToString()
        {            
            // For Id "p1_3_0_1" and Description "Speed Brake" this returns "Speed Brake | File
            // name is p1_3_0_1.wav". String concatenation treats null as empty, so a null
            // Description gives " | File name is p1_3_0_1.wav" and a null Id gives a name of just
            // ".wav", with no exception in either case.
            return Description + " | File name is " + Id + ".wav";
        }
    }

    /// <summary>
    /// strings with the description of the samples 
    /// (for dropping list), stays as a separate class
    /// </summary>
    class Samples
    {
        /// <summary>
        /// Personal resolves to the user's Documents folder. Each SamplesSubfolders entry is
        /// appended directly to this path.
        /// </summary>
        public static string SamplesFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\SyvaNor Sound Module samples";

        /// <summary>
        /// Index 0 is the root folder itself. The numbered folders 1, 2 and 6 sit under both Base
        /// and Customized. Entries begin and end with a backslash because they are joined by plain
        /// concatenation.
        /// </summary>
        public static string[] SamplesSubfolders = new string[] {
            "",
            "\\Base\\",
            "\\Base\\1\\",
            "\\Base\\2\\",
            "\\Base\\6\\",
            "\\Customized\\",
            "\\Customized\\1\\",
            "\\Customized\\2\\",
            "\\Customized\\6\\"
        };

        /// <summary>
        /// list from Wiki
        /// </summary>
        public static List<Sample> demoEffectsList = new List<Sample>()
        {
            new Sample() { Id = "test", Description = " Test all shakers at once" },
            new Sample() { Id = "hp_4_0_3", Description = "Belly landing (Demo mode available)" },
            new Sample() { Id = "hp_4_0_1", Description = "Runway/taxiway bumps (Demo mode available)" },
            new Sample() { Id = "hp_4_0_4", Description = "Runway/taxiway rolling (Demo mode available)" },
            new Sample() { Id = "p1_9_0_1", Description = "Stall (Demo mode available)" },
            new Sample() { Id = "p1_9_0_2", Description = "Stall (long) (Demo mode available)" },
            new Sample() { Id = "hp_4_0_2", Description = "Touch down (Demo mode available)" },
            new Sample() { Id = "hp_4_0_2L", Description = "Touch down: left LG (Demo mode available)" },
            new Sample() { Id = "hp_4_0_2R", Description = "Touch down: right LG (Demo mode available)" }
        };

        /// <summary>
        /// list from Wiki
        /// </summary>
        public static List<Sample> registeredEffectsList = new List<Sample>()
        {            
            new Sample() { Id = "hp_16_0_1", Description = "APU running" },
            new Sample() { Id = "p1_14_0_2", Description = "Canopy Jettison/Tear Off" },
            new Sample() { Id = "p1_14_0_1", Description = "Canopy Open/Close" },
            new Sample() { Id = "hp_5_0_z", Description = "Dashboard shake Z" },
            new Sample() { Id = "hp_5_0_y", Description = "Dashboard shake Y" },
            new Sample() { Id = "hp_5_0_x", Description = "Dashboard shake X" },
            new Sample() { Id = "directliftcontrol", Description = "Direct Lift Control" },
            new Sample() { Id = "h_14_0_L", Description = "Door close or tear off - left side" },
            new Sample() { Id = "h_14_0_R", Description = "Door close or tear off - right side" },
            new Sample() { Id = "p1_8_0_1", Description = "Drag parachute ejection" },
            new Sample() { Id = "p1_15_0_1", Description = "Eject" },            
            new Sample() { Id = "piston_beat", Description = "Engine Beat (Piston) - left/right sides" },
            new Sample() { Id = "piston_beatL", Description = "Engine Beat (Piston) - left side" },
            new Sample() { Id = "piston_beatR", Description = "Engine Beat (Piston) - right side" },
            new Sample() { Id = "p2_1_0_1", Description = "Engine Run" },
            new Sample() { Id = "p2_1_left_engine_running_lowfreq", Description = "Engine Rumble Jets and Turboprops Left Side" },
            new Sample() { Id = "p2_1_left_engine_running_midfreq", Description = "Engine Rumble Jets and Turboprops Left Side" },
            new Sample() { Id = "p2_1_left_engine_running_highfreq", Description = "Engine Rumble Jets and Turboprops Left Side" },
            new Sample() { Id = "p2_1_right_engine_running_lowfreq", Description = "Engine Rumble, low freq - right side" },
            new Sample() { Id = "p2_1_right_engine_running_midfreq", Description = "Engine Rumble, mid freq - right side" },
            new Sample() { Id = "p2_1_right_engine_running_highfreq", Description = "Engine Rumble, high freq - right side" },
            new Sample() { Id = "p1_10_0_1", Description = "Failure" },
            new Sample() { Id = "p1_10_0_L", Description = "Failure - left side" },
            new Sample() { Id = "p1_10_0_R", Description = "Failure - right side" },
            new Sample() { Id = "p1_12_0_1", Description = "Flaps extend/retract" },
            new Sample() { Id = "so_99_3_1L", Description = "G+ feeling left side" },
            new Sample() { Id = "so_99_3_1R", Description = "G+ feeling right side" },
            new Sample() { Id = "so_99_3_2L", Description = "G- feeling left side" },
            new Sample() { Id = "so_99_3_2R", Description = "G- feeling right side" },
            new Sample() { Id = "hp_10_0_A", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_B", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_F", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_M", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_L", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_LH", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_LM", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_R", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_RH", Description = "Generic constant vibro effect" },
            new Sample() { Id = "hp_10_0_RM", Description = "Generic constant vibro effect" },
            new Sample() { Id = "p1_6_7_1", Description = "Gun fire A10a" },
            new Sample() { Id = "p2_6_8_1", Description = "Gun fire A10c" },
            new Sample() { Id = "p3_6_4_1", Description = "Gun fire Bf109" },
            new Sample() { Id = "p1_6_6_1", Description = "Gun fire F15" },
            new Sample() { Id = "p2_6_12_1", Description = "Gun fire F86" },
            new Sample() { Id = "p2_6_11_3", Description = "Gun fire Fw190 MG131 left side" },
            new Sample() { Id = "p2_6_11_4", Description = "Gun fire Fw190 MG131 right side" },
            new Sample() { Id = "p2_6_11_1", Description = "Gun fire Fw190 MG151 left side" },
            new Sample() { Id = "p2_6_11_2", Description = "Gun fire Fw190 MG151 right side" },            
            new Sample() { Id = "h_6_1_1", Description = "Gun fire Ka-50" },
            new Sample() { Id = "h_6_2_1", Description = "Gun fire Mi-8" },
            new Sample() { Id = "p2_6_2_1", Description = "Gun fire Mig15" },
            new Sample() { Id = "p2_6_14_1", Description = "Gun fire Mig21" },
            new Sample() { Id = "p1_6_1_1", Description = "Gun fire Mig29" },
            new Sample() { Id = "p3_6_1_1", Description = "Gun fire P51 (all guns)" },
            new Sample() { Id = "p3_6_1_2", Description = "Gun fire P51 (root guns only)" },
            new Sample() { Id = "p1_6_2_1", Description = "Gun fire Su25" },
            new Sample() { Id = "p1_6_3_1", Description = "Gun fire Su25t" },
            new Sample() { Id = "p1_6_4_1", Description = "Gun fire Su27" },
            new Sample() { Id = "p1_6_5_1", Description = "Gun fire Su33" },
            new Sample() { Id = "h_6_3_1", Description = "Gun fire Uh-1" },
            new Sample() { Id = "p1_13_0_1", Description = "High Speed Shudders" },
            new Sample() { Id = "p2_2_14_1", Description = "Jet Afterburner" },
            new Sample() { Id = "p1_2_0_L", Description = "Jet Afteburner Left Engine" },
            new Sample() { Id = "p1_2_0_R", Description = "Jet Afteburner Right Engine" },            
            new Sample() { Id = "p1_7_0_2", Description = "Landing Gear Extend/Retract Moving" },
            new Sample() { Id = "p2_7_8_L", Description = "Landing Gear - Left" },
            new Sample() { Id = "p2_7_8_N", Description = "Landing Gear - Nose" },
            new Sample() { Id = "p2_7_8_R", Description = "Landing Gear - Right" },
            new Sample() { Id = "p1_7_0_1", Description = "Landing Lear Lock" },
            new Sample() { Id = "p1_7_0_3", Description = "Landing Gear Turbulence" },
            new Sample() { Id = "h_1_0_1", Description = "Main rotor whirl" },
            new Sample() { Id = "h_2_0_1", Description = "Main rotor whirl - Enhanced" },
            new Sample() { Id = "hp_11_0_M", Description = "Missile launch - middle" },
            new Sample() { Id = "hp_11_0_L", Description = "Missile launch/gun fire - left side" },
            new Sample() { Id = "hp_11_0_R", Description = "Missile launch/gun fire - right side" },            
            new Sample() { Id = "Click", Description = "Mouse click" },
            new Sample() { Id = "p1_3_0_1", Description = "Speed Brake" },
            new Sample() { Id = "so_99_1_1", Description = "SPS MiG-21" },
            new Sample() { Id = "h_8_0_1", Description = "Vortex Ring State" },
            new Sample() { Id = "p2_2_0_1", Description = "WEP(MW)" },
            new Sample() { Id = "so_99_2_1", Description = "Wings Fold/Unfold" },
            new Sample() { Id = "wings_moving", Description = "Wings Moving" }
        };
    }
}
