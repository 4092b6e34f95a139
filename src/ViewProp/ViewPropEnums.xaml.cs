/*
 * Enums shared by the view: input file kinds, error log codes, action kinds and trend directions,
 * most with explicit numbers.
 */
namespace ViewProp
{
	public enum FileType { JustCalls = 1, RbnArchive = 2, Cabrillo = 3 };
	public enum LogCode
	{
		None = 0
		, LogException = 101
		, EnqueueError = 102
		, ConsumerThreadException = 103
	};
    public enum ActionType { None = 0, Spot=1, Update=2, RemoveOldSpots=3, RemoveAndUpdate=4
        , RbnInfoUpdate=5, UpdateBacklog=6, UpdateTimeBar=7, ClearChartColumn=8
        , ImportSpot=9, ClearAllSpots=10, DirectSpot=11, DeleteSpot=12, UpdateWithSkimmers=13};
    /// <summary>
    /// No explicit numbers, so Unknown is zero and the default value.
    /// </summary>
    public enum Trend { Unknown, Down, Flat, Up,New }

}
