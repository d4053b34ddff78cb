using System.Collections.Generic;
using UnityEngine;

namespace ArtSharedDll
{
    //this controller will manage a group of controllers and the 
    //update and pause should affect all sub controllers
    //also destroy all sub controllers should call dispose function
    public class BatchEffectController
	{
		private LinkedList< EffectControllerBase > mEffList = new LinkedList< EffectControllerBase > ();
		
		public BatchEffectController ( )
		{
		}
		
		public void Pause ( )
		{
			for ( var eff = mEffList.First; eff != null; eff = eff.Next )
			{
				eff.Value.Pause ( );
			}
		}
		
		public void Resume ( )
		{
			for ( var eff = mEffList.First; eff != null; eff = eff.Next )
			{
				eff.Value.Resume ( );
			}
		}

		/// <summary>
		/// Null is ignored, so a failed factory result can be passed straight in.
		/// </summary>
		public void Add ( EffectControllerBase eff )
		{
			if ( eff == null )
			{
				return;
			}
			
			mEffList.AddLast ( eff );
		}

		public void Remove ( EffectControllerBase eff )
		{
			mEffList.Remove ( eff );
		}
		
		public void Update ( float dt )
		{
			var eff = mEffList.First;
			while ( eff != null )
			{
				bool complete = eff.Value.Update ( dt );
				if ( complete )
				{
					// Next is read before the node is removed, since a removed node no longer
					// links to the rest of the list. Completed effects are stopped before removal.
					var del = eff;
					eff = eff.Next;
					del.Value.Stop ( );
					mEffList.Remove ( del );
					
					continue;
				}
				
				eff = eff.Next;
			}
		}
		
		
		/// <summary>
		/// Every effect is stopped before the list is cleared, and the controller stays usable
		/// afterwards.
		/// </summary>
		public void Dispose ( )
		{
			for ( var eff = mEffList.First; eff != null; eff = eff.Next )
			{
				eff.Value.Stop ( );
			}
			mEffList.Clear ( );
		}
	}
}
