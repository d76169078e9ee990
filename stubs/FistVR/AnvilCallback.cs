// Stand-in for FistVR.AnvilCallback (the host game cannot be had here): an asset load that is not done until CompleteNow runs its loader.
using System;

namespace FistVR
{
	public class AnvilCallback<T>
	{
		public T Result;
		public bool IsCompleted;
		private readonly Func<T> m_load;
		public AnvilCallback(Func<T> load) { m_load = load; }
		public void CompleteNow()
		{
			if (IsCompleted) return;
			Result = m_load();
			IsCompleted = true;
		}
	}
}
