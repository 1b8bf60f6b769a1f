/// <summary>
/// Learning settings with explicit values; UNKNOWN is -1, apart from NOT_SET at zero.
/// </summary>
public enum LearningContext
{
	UNKNOWN = -1,
	NOT_SET = 0,
	HOME = 1,
	NON_FORMAL = 2,
	FORMAL = 3,
	OTHER = 4
}
