/*
 * Drives an NGUI progress bar from CurrentValue and MaxValue. On every physics step it also writes
 * a label showing a percentage, a value, a value over the maximum, or nothing, depending on
 * _progressType.
 */
using System;
using UnityEngine;
public class ProgressBar : MonoBehaviour
{
	public enum ProgressBarForegroundType
	{
		None,
		Percentage,
		AbsoluteValue,
		AbsoluteValueMaxValue
	}
	
	private UIProgressBar _progressBar;
	public GameObject label; 
	
	public float _progressBarValue = 0f;
	
	public ProgressBarForegroundType _progressType = ProgressBarForegroundType.Percentage;
	
	public float MaxValue = 100f;
	
	public float CurrentValue
	{
		get 
		{ 
			return _progressBarValue;
		}
		set
		{
	    	_progressBarValue = value;
		}
	}
	
	public void Reset ()
	{
		_progressBarValue = 0f;
		// Reset can run before Start has fetched the bar, hence the null check.
		if(null!=_progressBar)
			_progressBar.value = 0f;
	}
	
	void Start ()
	{
		_progressBar = gameObject.GetComponent<UIProgressBar>();
		_progressBar.value = 0f;
	}
	private float guardNumber(float number,float min, float max)
	{
		return Math.Max(min, Math.Min(max, number));
	}
	void FixedUpdate ()
	{
		string labelText;
		switch (_progressType)
		{
			case ProgressBarForegroundType.Percentage:
				// Label values are clamped to the range. For example, 45 of 60 gives 75%, and 150
				// of 100 gives 100%.
				labelText = ((int)(guardNumber(CurrentValue / MaxValue, 0f, 1f) * 100f)) + "%";
				break;
			case ProgressBarForegroundType.AbsoluteValue:
				labelText = ((int)guardNumber( CurrentValue, 0f, MaxValue )).ToString();
				break;
			case ProgressBarForegroundType.AbsoluteValueMaxValue:
				labelText = string.Format ("{0} / {1}", (int)guardNumber(CurrentValue, 0f, MaxValue), (int)MaxValue);
				break;
			default:
				labelText = string.Empty;
				break;
		}
		// The bar itself gets the unclamped ratio.
		_progressBar.value = CurrentValue / MaxValue;
		label.GetComponent<UILabel>().text = labelText; 
	}
}
