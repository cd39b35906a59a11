namespace GalraLin.Internal {

	/**
	@summary Valrinor 클라이언트 라이프사이클 이벤트.
	*/
	public enum NZLifecycleEvent {
		/// <summary>
		/// Lifecycle events of the client, in the order Enable, Disable, Update, Quit.
		/// </summary>
		Enable,
		Disable,
		Update,
		Quit
	}
}
