namespace mimeVio
{
	/// <summary>
	/// The shell objects that SendToMenuItem holds while it lives.
	/// </summary>
	public struct CSendToMenu
	{
		public unsafe IShellFolder* m_psfDesktop;

		public unsafe IMalloc* m_pMalloc;

		public unsafe IShellFolder* m_psfSendTo;
	}
}
