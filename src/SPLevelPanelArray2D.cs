/*
 * Wraps jagged rows of level panels so Unity can serialize the grid, and lets callers reach a
 * panel as [row, column].
 */
using System;
using UnityEngine;

[Serializable]
public class SPLevelPanelArray2D
{
	[Serializable]
	public class SPLevelPanelArray1D
	{
		public SPLevelSelectPanel[] cols;

		public SPLevelSelectPanel this[int index]
		{
			get { return cols[index]; }
			set { cols[index] = value; }
		}
	}

	public SPLevelPanelArray1D[] rows;

	public SPLevelSelectPanel this[int indexr, int indexc]
	{
		get { return rows[indexr][indexc]; }
		set { rows[indexr][indexc] = value; }
	}
}
