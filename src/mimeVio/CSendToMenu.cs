namespace mimeVio
{
	/// <summary>
	/// Native side of SendToMenuItem: the shell objects it holds while the menu lives.
	/// </summary>
	public struct CSendToMenu
	{
		public unsafe IShellFolder* m_psfDesktop;

		public unsafe IMalloc* m_pMalloc;

		public unsafe IShellFolder* m_psfSendTo;
	}
}
