/*
 * Fixed palette name tables: 30 palette names in alphabetical order and 40 two-part "first;second"
 * combinations.
 */
namespace App.Resources;

internal class ChartPalettes
{
	public const string NatureColorsPalette = "Nature Colors";

	/// <summary>
	/// Same string as PaletteCombinations[26], the entry that pairs Nature Colors with itself.
	/// </summary>
	public const string NatureColorsVariant = "Nature Colors;Nature Colors";

	public static readonly string[] PaletteNames = new string[30]
	{
		"Apex", "Aspect", "Black and White", "Chameleon", "Civic", "Concourse", "Equity", "Flow", "Foundry", "Grayscale",
		"In A Fog", "Median", "Metro", "Mixed", "Module", "Nature Colors", "Northern Lights", "Office", "Opulent", "Oriel",
		"Origin", "Paper", "Pastel Kit", "Solstice", "Technic", "Terracotta Pie", "The Trees", "Trek", "Urban", "Verve"
	};

	/// <summary>
	/// Five first parts (Light, Chameleon, Gray, Nature Colors, Dark) are each paired with the same
	/// eight second parts in the same order, giving 5 × 8 = 40. Every second part also appears in
	/// PaletteNames, while Light, Gray and Dark do not.
	/// </summary>
	public static readonly string[] PaletteCombinations = new string[40]
	{
		"Light;Chameleon", "Light;In A Fog", "Light;Nature Colors", "Light;Pastel Kit", "Light;Terracotta Pie", "Light;The Trees", "Light;Office", "Light;Black and White", "Chameleon;Chameleon", "Chameleon;In A Fog",
		"Chameleon;Nature Colors", "Chameleon;Pastel Kit", "Chameleon;Terracotta Pie", "Chameleon;The Trees", "Chameleon;Office", "Chameleon;Black and White", "Gray;Chameleon", "Gray;In A Fog", "Gray;Nature Colors", "Gray;Pastel Kit",
		"Gray;Terracotta Pie", "Gray;The Trees", "Gray;Office", "Gray;Black and White", "Nature Colors;Chameleon", "Nature Colors;In A Fog", "Nature Colors;Nature Colors", "Nature Colors;Pastel Kit", "Nature Colors;Terracotta Pie", "Nature Colors;The Trees",
		"Nature Colors;Office", "Nature Colors;Black and White", "Dark;Chameleon", "Dark;In A Fog", "Dark;Nature Colors", "Dark;Pastel Kit", "Dark;Terracotta Pie", "Dark;The Trees", "Dark;Office", "Dark;Black and White"
	};
}
