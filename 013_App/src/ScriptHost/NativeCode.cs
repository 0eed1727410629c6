using System;
using System.CodeDom.Compiler;

namespace ScriptHost
{
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
	internal enum NativeCode : int
	{
		Code1 = 1,
		Code2 = 2,
		Code3 = 3,
		Code4 = 4,
		Code5 = 5,
		Code6 = 6,
		Code7 = 7,
		Code8 = 8,
		Code9 = 9,
		Code10 = 10,
		Code11 = 11,
		Code12 = 12,
		Code13 = 13,
		Code14 = 14,
		Code15 = 15,
		Code16 = 16,
		Code17 = 17,
		Code18 = 18,
		Code19 = 19,
		Code20 = 20,
		Code21 = 21,
		Code22 = 22,
		Code23 = 23,
		Code24 = 24,
		Code25 = 25,
		Code26 = 26,
		Code27 = 27,
		Code28 = 28,
		Code29 = 29,
		Code30 = 30,
		Code31 = 31,
		Code32 = 32,
		Code33 = 33,
		Code34 = 34,
		Code35 = 35,
		Code36 = 36,
		Code37 = 37,
		Code38 = 38,
		Code39 = 39,
		Code40 = 40,
		Code41 = 41,
		Code42 = 42,
		Code43 = 43,
		Code44 = 44,
		Code45 = 45,
		Code46 = 46,
		Code47 = 47,
		Code48 = 48,
		Code49 = 49,
		Code50 = 50,
		Code51 = 51,
	}

	[Flags]
	[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
	internal enum NativeAccessFlags : uint
	{
		Flag16 = 65536u,
		Flag17 = 131072u,
		Flag18 = 262144u,
		Flag19 = 524288u,
		Flag20 = 16777216u,
		Flag1 = 1u,
		Flag2 = 2u,
		Flag3 = 4u,
		Flag4 = 8u,
		Flag5 = 16u,
		Flag6 = 32u,
		Flag7 = 64u,
		Flag8 = 128u,
		Flag9 = 256u,
		Flag10 = 131080u,
		Flag11 = 131296u,
		Flag12 = 131072u,
		Flag13 = 131096u,
		Flag14 = 24u,
		Flag15 = 24u,
		Flag21 = 983551u,
	}

	internal enum NativeOption : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}

	internal enum NativeState : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}

	internal enum NativeResult : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}
}
