/*
 * Stores PinballItem objects keyed by their Name; the string indexer returns null when no item has
 * that name.
 */
using System;
using System.Collections.Specialized;

namespace SolriTo.PinballEngine
{
	public class PinballItemCollection : NameObjectCollectionBase
	{
		public PinballItemCollection()
		{
		}

		public void Add( PinballItem item )
		{
			this.BaseAdd( item.Name, item );
		}

		public  PinballItem this[String name]  
		{
			get  
			{
                return this.BaseGet(name) as PinballItem;
			}
			set  
			{
				this.BaseSet(name, value );
			}
		}

		public System.Collections.ICollection Values
		{
			get{ return this.BaseGetAllValues(); }
		}
	}
}
