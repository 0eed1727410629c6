/*
 * Groups named integer constants into five structs. Four of them expose a static array that lists
 * their constants in ascending order, and one offers a membership check over a subset of its
 * codes.
 */
using System;



namespace Helpers {
    internal struct IndexSet {
        public const Int32 Index0 = 0;

        public const Int32 Index2 = 2;

        public const Int32 Index4 = 4;

        public const Int32 Index1 = 1;

        public const Int32 Index3 = 3;

        /// <summary>
        /// Lists the constants in ascending order even though they are declared out of order; const
        /// fields can be referenced before their declaration, so the initializer sees their values.
        /// </summary>
        public static System.Int32[] Indexes = new System.Int32[] {
            Index0,
            Index1,
            Index2,
            Index3,
            Index4,
        };
    }

    internal struct StatusCodes {
        public const Int32 Code0 = 0;

        public const Int32 Code2 = 2;

        public const Int32 Code3 = 3;

        public const Int32 Code4 = 4;

        public const Int32 Code6 = 6;

        public const Int32 Code7 = 7;

        /// <summary>
        /// Accepts only 0, 1 and 2; codes 3 through 7 are declared but return false here.
        /// </summary>
        public static Boolean IsKnownCode(Int32 code) {
            return
                code == StatusCodes.Code0
                || code == StatusCodes.Code1
                || code == StatusCodes.Code2;
        }

        public const Int32 Code1 = 1;

        public const Int32 Code5 = 5;
    }

    internal struct FlagSet {
        public const Int32 Flag1 = 1;

        public const Int32 Flag3 = 3;

        public const Int32 Flag5 = 5;

        public const Int32 Flag7 = 7;

        /// <summary>
        /// Covers Flag0 through Flag8, nine entries in ascending order.
        /// </summary>
        public static System.Int32[] Flags = new System.Int32[] {
            Flag0,
            Flag1,
            Flag2,
            Flag3,
            Flag4,
            Flag5,
            Flag6,
            Flag7,
            Flag8,
        };

        public const Int32 Flag0 = 0;

        public const Int32 Flag2 = 2;

        public const Int32 Flag4 = 4;

        public const Int32 Flag6 = 6;

        public const Int32 Flag8 = 8;
    }

    internal struct LevelSet {
        public const Int32 Level1 = 1;

        public const Int32 Level3 = 3;

        public const Int32 Level5 = 5;

        /// <summary>
        /// Holds six entries, 0 through 5.
        /// </summary>
        public static System.Int32[] Levels = new System.Int32[] {
            Level0,
            Level1,
            Level2,
            Level3,
            Level4,
            Level5,
        };

        public const Int32 Level0 = 0;

        public const Int32 Level2 = 2;

        public const Int32 Level4 = 4;
    }

    internal struct ModeSet {
        public const Int32 Mode1 = 1;

        public const Int32 Mode3 = 3;

        public const Int32 Mode5 = 5;

        /// <summary>
        /// Same pattern: six entries, 0 through 5.
        /// </summary>
        public static System.Int32[] Modes = new System.Int32[] {
            Mode0,
            Mode1,
            Mode2,
            Mode3,
            Mode4,
            Mode5,
        };

        public const Int32 Mode0 = 0;

        public const Int32 Mode2 = 2;

        public const Int32 Mode4 = 4;
    }
}
