/// <summary>
/// Three difficulty levels, kept in TempData.selectedDiff.
/// </summary>
public enum Difficulty {
	One,
	Two,
	Three
}
