/*
 * Pairs a codeline number with that codeline's data as an untyped object.
 */
using System;

namespace TORRADOR.Readers.QA.FullPage
{
	public struct MRZCodelineData
	{
		public Int32 puCodelineNum;
		public object puData;	
	}

}
