using System;

namespace RebarDotNet
{
	/// <summary>
	/// One band of the rebar; Created tells whether the band is already in a collection, so the
	/// collection editor adds only the new ones.
	/// </summary>
	public class BandWrapper
	{
		private bool bCreated = false;

		public bool Created
		{
			get { return bCreated; }
		}

		internal void SetCreated()
		{
			bCreated = true;
		}
	}
}
