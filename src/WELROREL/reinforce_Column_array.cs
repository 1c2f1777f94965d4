/*
 * Keeps one shared static Reinforce_Column_data value that groups line attribute settings for each
 * column element, bar sizes and four Kaburi values. Each element struct wraps only an Attribute of
 * four integers, so they differ only by their place in Reinforce_Column_data.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace WELROREL
{
    [StandardModule]
    internal sealed class reinforce_Column_array
    {
        /// <summary>
        /// Changes reach the shared state only when made through this field directly; copying it to
        /// a local and editing the copy leaves it unchanged.
        /// </summary>
        public static Reinforce_Column_data Reinforce_Column_state;

        public struct Attribute
        {
            public int LineColor;
            public int LineType;
            public int Glay;
            public int Lay;
        }

        public struct BarSize
        {
            public double dblD10;
            public double dblD13;
            public double dblD16;
            public double dblD19;
            public double dblD22;
            public double dblD25;
            public double dblD29;
            public double dblD32;
            public double dblD35;
            public double dblD38;
            public double dblD41;
        }

        public struct Column_Name
        {
            public Attribute udtAttribute;
        }

        public struct Column_Structure
        {
            public Attribute udtAttribute;
        }

        public struct Hoop
        {
            public Attribute udtAttribute;
        }

        public struct Kutai
        {
            public Attribute udtAttribute;
        }

        public struct Main_reinforcement
        {
            public Attribute udtAttribute;
        }

        public struct Main_reinforcement_Sunpo
        {
            public Attribute udtAttribute;
        }

        public struct Reinforce_Column_data
        {
            public Kutai Kutai;
            public Main_reinforcement Syukin;
            public Hoop Hoop;
            public SubHoop SUBHoop;
            public Column_Structure Column_Structure;
            public Main_reinforcement_Sunpo Main_reinforcement_Sunpo;
            public Column_Name Column_Name;
            public Sunpo Sunpo;
            public BarSize BarSize;
            public double dblKaburiU;
            public double dblKaburiB;
            public double dblKaburiL;
            public double dblKaburiR;
            /// <summary>
            /// Unlike the other members this is a reference: it stays null until an array is
            /// assigned, and copies of the struct share that array.
            /// </summary>
            public double[] dblBarSize;
        }

        public struct SubHoop
        {
            public Attribute udtAttribute;
        }

        public struct Sunpo
        {
            public Attribute Attribute;
            /// <summary>
            /// Sunpo_1, 3 and 4 pair a Mode flag with a Value, while 5 to 7 have only a flag; all
            /// flags start false and values zero.
            /// </summary>
            public bool Sunpo_1_Mode;
            public double Sunpo_1_Value;
            public bool Sunpo_3_Mode;
            public double Sunpo_3_Value;
            public bool Sunpo_4_Mode;
            public double Sunpo_4_Value;
            public bool Sunpo_5_Mode;
            public bool Sunpo_6_Mode;
            public bool Sunpo_7_Mode;
        }
    }
}
