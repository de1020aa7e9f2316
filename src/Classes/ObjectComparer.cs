/*
 * Sorts objects of type T by the value of one property read through reflection. Null objects come
 * before non-null ones, and so do objects whose property value is null or not IComparable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace MusicManager.Classes
{
	internal class ObjectComparer<T> : Comparer<T>
	{
		private PropertyInfo PInfo;
		
		public ObjectComparer(PropertyInfo pi)
		{
			PInfo = pi;
		}
		
		public ObjectComparer(string property)
		{
			PInfo = typeof(T).GetProperty(property);
		}
		
		public override int Compare(T x, T y)
		{
			if ((object)x == null && (object)y == null)
			{
				return 0;
			}
			else if ((object)x == null)
			{
				return -1;
			}
			else if ((object)y == null)
			{
				return 1;
			}
			else
			{
				// A value that is not IComparable becomes null here, so it sorts like a missing
				// value. vy is passed to CompareTo as it is, even when it is null.
				IComparable vx = PInfo.GetValue(x, null) as IComparable;
				object vy = PInfo.GetValue(y, null);
				if (vx == null)
				{
					return vy == null ? 0 : -1;
				}
				return vx.CompareTo(vy);
			}
		}
	}
}
