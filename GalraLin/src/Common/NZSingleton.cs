//=====================================================================
// 싱글톤
//
//=====================================================================

namespace GalraLin.Common
{
//=====================================================================
// NZSingleton
//=====================================================================
public class NZSingleton<T> where T : class,new()
{
	/// <summary>
	/// T must have a public parameterless constructor (new()), so code can still create other
	/// instances directly.
	/// </summary>
	protected NZSingleton()
	{
	}

	public static T Instance
	{
		get { return Nested.instance; }
	}

	// Nested class
	private class Nested
	{
		static Nested()	{	}

		/// <summary>
		/// Created on the first Instance read. The empty static constructor above keeps it from
		/// being created earlier, and type initialization creates it once across threads.
		/// </summary>
		internal static readonly T	instance = new T();
	}
}	
}
