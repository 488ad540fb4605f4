/*
 * Typed list of Ball objects over CollectionBase, which Pinball iterates with foreach for gravity,
 * collisions and model updates.
 */
using System.Collections;

namespace SolriTo.PinballEngine
{
	public class BallCollection : CollectionBase
	{
		public BallCollection()
		{
		}

		public void Add( Ball ball )
		{
			InnerList.Add( ball );
		}

		public void Remove( Ball ball )
		{
			InnerList.Remove( ball );
		}

		public Ball this[int index]  
		{
			get  
			{
				return (Ball)InnerList[index];
			}
			set  
			{
				InnerList[index] = value;
			}
		}
	}
}
