namespace GalraLin.SDK
{
	// PlayerGameData
	public class NZPlayerGameData
	{
		// Variable
		private static int _level = 0;
		/// <summary>
		/// All values are static, so every instance shares one copy for the whole process.
		/// </summary>
		private static int _grade = 0;
		private static string _cohort1 = "";
		private static string _cohort2 = "";
		private static string _cohort3 = "";
		private static string _cohort4 = "";
		private static string _cohort5 = "";

		// Constructor
		public NZPlayerGameData() { }

		// Properties
		public static int level { get { return _level; } set { _level = value; } }
		public static int grade { get { return _grade; } set { _grade = value; } }
		/// <summary>
		/// Each of the five cohort values is tagged with the same "cohort" response id.
		/// </summary>
		[ResponseId("cohort")]
		public static string cohort1 { get { return _cohort1; } set { _cohort1 = value; } }
		[ResponseId("cohort")]
		public static string cohort2 { get { return _cohort2; } set { _cohort2 = value; } }
		[ResponseId("cohort")]
		public static string cohort3 { get { return _cohort3; } set { _cohort3 = value; } }
		[ResponseId("cohort")]
		public static string cohort4 { get { return _cohort4; } set { _cohort4 = value; } }
		[ResponseId("cohort")]
		public static string cohort5 { get { return _cohort5; } set { _cohort5 = value; } }
	}
}
