/*
 * Base for Perio actions: each instance gets a fresh random Guid id.
 */
using System;

namespace NaviModel.Perio
{
	internal abstract class PerioAction
	{
		public Guid Id;

		public PerioAction()
		{
			Id = Guid.NewGuid();
		}
	}
}
