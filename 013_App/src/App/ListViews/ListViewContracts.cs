/*
 * Declares the contracts list and table views use with their hosts: commands such as showing a
 * message, selecting a scenario or grid object, and saving or loading a table layout. It also
 * covers Gantt view state, selection, XML persistence, row filtering, and item selection and
 * renaming. Three enums complete it: sort orders with time scales, key values with modifier bits,
 * and panel kinds. Each type is either a set of values or a member list for an implementing view
 * to fill in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AddInContexts;
using App.Experimentation;
using App.Model;
using App.ViewStates;
using Parsing;

namespace App.ListViews
{
	internal interface IViewCommands
	{
		void ShowMessage(string message);
		void RefreshView();
		void SelectScenario(ExperimentScenario scenario, string propertyName = null);
		void SelectGridObject(string gridObjectInstanceName);
		void SaveDesign(TableLayout state);
		void LoadDesign(TableLayout state);
		/// <summary>
		/// ValidateControls takes changed by reference, so the method can set it as well as return
		/// its result.
		/// </summary>
		bool ValidateControls(BindingList<ExperimentControlModel> controls, ref bool changed);
	}

	internal interface IViewStateful
	{
		void GetViewState(GanttViewState state);
		void RestoreViewState(GanttViewState state);
	}

	internal interface ISelectionProvider
	{
		IEnumerable<object> SelectedObjects { get; }
		PropertyGridContext SelectionContext { get; }
		string Description { get; }
		bool OwnsObject(object item);
		bool SelectObject(object item, string propertyName);
	}

	/// <summary>
	/// Unlike WriteToXml, ReadFromXml returns a bool and also receives the owner object.
	/// </summary>
	internal interface IViewPersistable
	{
		void WriteToXml(XmlWriter writer, XmlWriteContext context);
		bool ReadFromXml(XmlReader reader, LoadContext context, object owner);
	}

	internal interface IItemLabelSource<T>
	{
		IEnumerable<T> GetItems();
		string Label { get; set; }
	}

	internal interface IListSelectionNotifier
	{
		void NotifyListItemSelected(int index);
	}

	/// <summary>
	/// Sort orders (0 to 4) and time scales (5 to 9) share this enum without overlap. One field can
	/// hold either kind, but a value from one set never matches a member of the other.
	/// </summary>
	internal enum SortOrder2
	{
		None = 0,
		NameAscending = 1,
		NameDescending = 2,
		TypeAscending = 3,
		TypeDescending = 4,

		// The time scales a Gantt view is shown at.
		Hour = 5,
		Day = 6,
		Week = 7,
		Month = 8,
		Year = 9,
	}

	internal interface IFilterableRows
	{
		IEnumerable GetFilteredRows();
		string FilterString { get; set; }
	}

	internal interface IClosingNotifier
	{
		void NotifyClosing();
	}

	/// <summary>
	/// The low 16 bits (KeyCode, 65535) hold a key code, and the bits above them (Modifiers,
	/// -65536) hold Shift (65536), Control (131072) and Alt (262144). Key codes are plain numbers
	/// rather than bits, so only modifiers are added to them. For example, Control|S is 131072 | 83
	/// = 131155, and masking that with KeyCode gives back 83, which is S.
	/// </summary>
	[Flags]
	internal enum ColumnFlags
	{
		Modifiers = -65536,
		None = 0,
		LButton = 1,
		RButton = 2,
		Cancel = 3,
		MButton = 4,
		XButton1 = 5,
		XButton2 = 6,
		Back = 8,
		Tab = 9,
		LineFeed = 10,
		Clear = 12,
		Return = 13,
		Enter = 13,
		ShiftKey = 16,
		ControlKey = 17,
		Menu = 18,
		Pause = 19,
		Capital = 20,
		CapsLock = 20,
		KanaMode = 21,
		HanguelMode = 21,
		HangulMode = 21,
		JunjaMode = 23,
		FinalMode = 24,
		HanjaMode = 25,
		KanjiMode = 25,
		Escape = 27,
		IMEConvert = 28,
		IMENonconvert = 29,
		IMEAccept = 30,
		IMEAcceptAlias = 30,
		IMEModeChange = 31,
		Space = 32,
		Prior = 33,
		PageUp = 33,
		Next = 34,
		PageDown = 34,
		End = 35,
		Home = 36,
		Left = 37,
		Up = 38,
		Right = 39,
		Down = 40,
		/// <summary>
		/// These aliases add no values. Each takes the value of the member it names, even where
		/// that member, such as Delete or D2, is declared further down.
		/// </summary>
		cHr = Left,
		cHS = Up,
		cHs = Right,
		cHT = Down,
		// The keys the views handle, under the short names they compare with (named in
		// declaration order, as Left..Down above).
		cHg = Capital,
		cHL = Escape,
		cHw = Delete,
		cHy = D2,
		cHZ = D3,
		chE = D,
		chf = G,
		chG = H,
		chh = K,
		chI = L,
		chJ = N,
		chk = Q,
		chL = R,
		chl = S,
		chn = W,
		cIA = F2,
		ciP = Shift,
		cip = Control,
		Select = 41,
		Print = 42,
		Execute = 43,
		Snapshot = 44,
		PrintScreen = 44,
		Insert = 45,
		Delete = 46,
		Help = 47,
		D0 = 48,
		D1 = 49,
		D2 = 50,
		D3 = 51,
		D4 = 52,
		D5 = 53,
		D6 = 54,
		D7 = 55,
		D8 = 56,
		D9 = 57,
		A = 65,
		B = 66,
		C = 67,
		D = 68,
		E = 69,
		F = 70,
		G = 71,
		H = 72,
		I = 73,
		J = 74,
		K = 75,
		L = 76,
		M = 77,
		N = 78,
		O = 79,
		P = 80,
		Q = 81,
		R = 82,
		S = 83,
		T = 84,
		U = 85,
		V = 86,
		W = 87,
		X = 88,
		Y = 89,
		Z = 90,
		LWin = 91,
		RWin = 92,
		Apps = 93,
		Sleep = 95,
		NumPad0 = 96,
		NumPad1 = 97,
		NumPad2 = 98,
		NumPad3 = 99,
		NumPad4 = 100,
		NumPad5 = 101,
		NumPad6 = 102,
		NumPad7 = 103,
		NumPad8 = 104,
		NumPad9 = 105,
		Multiply = 106,
		Add = 107,
		Separator = 108,
		Subtract = 109,
		Decimal = 110,
		Divide = 111,
		F1 = 112,
		F2 = 113,
		F3 = 114,
		F4 = 115,
		F5 = 116,
		F6 = 117,
		F7 = 118,
		F8 = 119,
		F9 = 120,
		F10 = 121,
		F11 = 122,
		F12 = 123,
		F13 = 124,
		F14 = 125,
		F15 = 126,
		F16 = 127,
		F17 = 128,
		F18 = 129,
		F19 = 130,
		F20 = 131,
		F21 = 132,
		F22 = 133,
		F23 = 134,
		F24 = 135,
		NumLock = 144,
		Scroll = 145,
		LShiftKey = 160,
		RShiftKey = 161,
		LControlKey = 162,
		RControlKey = 163,
		LMenu = 164,
		RMenu = 165,
		BrowserBack = 166,
		BrowserForward = 167,
		BrowserRefresh = 168,
		BrowserStop = 169,
		BrowserSearch = 170,
		BrowserFavorites = 171,
		BrowserHome = 172,
		VolumeMute = 173,
		VolumeDown = 174,
		VolumeUp = 175,
		MediaNextTrack = 176,
		MediaPreviousTrack = 177,
		MediaStop = 178,
		MediaPlayPause = 179,
		LaunchMail = 180,
		SelectMedia = 181,
		LaunchApplication1 = 182,
		LaunchApplication2 = 183,
		OemSemicolon = 186,
		Oem1 = 186,
		Oemplus = 187,
		Oemcomma = 188,
		OemMinus = 189,
		OemPeriod = 190,
		OemQuestion = 191,
		Oem2 = 191,
		Oemtilde = 192,
		Oem3 = 192,
		OemOpenBrackets = 219,
		Oem4 = 219,
		OemPipe = 220,
		Oem5 = 220,
		OemCloseBrackets = 221,
		Oem6 = 221,
		OemQuotes = 222,
		Oem7 = 222,
		Oem8 = 223,
		OemBackslash = 226,
		Oem102 = 226,
		ProcessKey = 229,
		Packet = 231,
		Attn = 246,
		Crsel = 247,
		Exsel = 248,
		EraseEof = 249,
		Play = 250,
		Zoom = 251,
		NoName = 252,
		Pa1 = 253,
		OemClear = 254,
		KeyCode = 65535,
		Shift = 65536,
		Control = 131072,
		Alt = 262144,
	}

	/// <summary>
	/// The class constraint limits T to reference types, so NextItemAfter is allowed to return
	/// null.
	/// </summary>
	internal interface IItemSelector<T> where T : class
	{
		void SelectItem(T item);
		T NextItemAfter(T item);
		void BeginRenameItemInPlace();
	}

	/// <summary>
	/// The seven short names add no values. Each equals the ordinary member at the same position,
	/// so cKb is 0 and cKe is 6.
	/// </summary>
	internal enum PanelKind
	{
		None = 0,
		Properties = 1,
		Tables = 2,
		Schedules = 3,
		Results = 4,
		Logs = 5,
		Dashboards = 6,

		// The kinds of the project tree's nodes, under the seven consecutive short names the
		// nodes return, in the order of the values above.
		cKb = None,
		cKC = Properties,
		cKc = Tables,
		cKD = Schedules,
		cKd = Results,
		cKE = Logs,
		cKe = Dashboards,
	}
}
