using System;
using System.Collections;

namespace RebarDotNet
{
	/// <summary>
	/// The rebar's bands.
	/// </summary>
	public class BandCollection : CollectionBase
	{
		public int Add(BandWrapper band)
		{
			band.SetCreated();
			return List.Add(band);
		}
	}
}
