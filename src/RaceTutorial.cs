/*
 * Shows one of up to four tutorial stage objects at a time, switched by assigning the stage
 * property.
 */
using UnityEngine;

public class RaceTutorial : MonoBehaviour
{
	public GameObject stage1;
	public GameObject stage2;
	public GameObject stage3;
	public GameObject stage4;
	
	private int mStageIndex;
	
	public int stage
	{
		get
		{
			return mStageIndex;
		}
		set
		{
			mStageIndex = value;
			// Out-of-range values are clamped, e.g. 0 becomes 1 and 7 becomes 4.
			if (mStageIndex < 1)
				mStageIndex = 1;
			else if (mStageIndex > 4)
				mStageIndex = 4;
			
			// Null slots are skipped; each assigned stage is active only when it matches the
			// index, so the others are hidden.
			if (stage1 != null)
				stage1.SetActive(mStageIndex == 1);
			if (stage2 != null)
				stage2.SetActive(mStageIndex == 2);
			if (stage3 != null)
				stage3.SetActive(mStageIndex == 3);
			if (stage4 != null)
				stage4.SetActive(mStageIndex == 4);
		}
	}
}
