/*
 * Orders ArrayList rows whose elements from index 1 on are string sort keys. A supplied delegate
 * decides from element 1 alone; otherwise keys are compared case-insensitively one by one, and the
 * first unequal key decides.
 */
using System;
using System.Collections;

namespace BELNEREN.ALVIVIA{
	/// <summary>
	/// Summary description for BatchRecordComparer.
	/// </summary>
	internal class RecordComparer : IComparer
	{
		DSortCompare mySortCompareDelegate;
		eSortOrder[] mySortByOrder;
		CaseInsensitiveComparer myComparer = new CaseInsensitiveComparer();

		public RecordComparer(eSortOrder[] sortByOrder, DSortCompare sortCompareDelegate)
		{
			mySortCompareDelegate = sortCompareDelegate;
			mySortByOrder = sortByOrder;

		}

		// Calls CaseInsensitiveComparer.Compare
		int IComparer.Compare(Object x, Object y)
		{
			if (mySortCompareDelegate != null)
			{
				return mySortCompareDelegate((string)((ArrayList)x)[1], (string)((ArrayList)y)[1]);
			}
			else
			{
				int compareResult;
				for (int i = 0; i < mySortByOrder.Length; i++)
				{
					if (mySortByOrder[i] == eSortOrder.Ascending)
					{
						compareResult = myComparer.Compare((string)((ArrayList)x)[i + 1], (string)((ArrayList)y)[i + 1]);
					}
					else
					{
						// Swapping the arguments gives descending order: keys "b" and "a" compare
						// as negative, so "b" sorts first.
						compareResult = myComparer.Compare((string)((ArrayList)y)[i + 1], (string)((ArrayList)x)[i + 1]);
					}

					if (compareResult != 0) return compareResult;
				}
				return 0;
			}

		}
	}

}
