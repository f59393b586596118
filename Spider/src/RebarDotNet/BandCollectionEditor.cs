/*
 * Design-time collection editor that writes edited bands back into the BandCollection being
 * edited.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace RebarDotNet
{
	public class BandCollectionEditor : CollectionEditor 
	{
		public BandCollectionEditor(Type type) : base(type)
		{
		}

		protected override object SetItems(object editValue, object[] value) 
		{
			foreach (BandWrapper b in value)
			{
				// Bands whose Created is true are skipped.
				if (!b.Created)
				{
					((BandCollection)editValue).Add(b);
				}
			}

			return editValue;
		}

	}
}
