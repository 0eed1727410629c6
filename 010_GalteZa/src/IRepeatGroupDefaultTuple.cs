/*
 * One default row of a repeat group, with values read and written per property name.
 */
using System;

namespace GalteZa
{
  public interface IRepeatGroupDefaultTuple
	{
		void SetValueFor(String propertyName, String value);
		String GetValueFor(String propertyName);
	}
}
