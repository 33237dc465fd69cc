/*
 * A UITextList that holds one text and scrolls it automatically when it wraps to more lines than
 * are visible. SetCellText only stores the new text. On the next frame, Update swaps it in,
 * rebuilds the list and counts the wrapped lines. Then, every two seconds, it scrolls by the
 * number of visible lines until all lines have passed, and starts again from the top.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
[ExecuteInEditMode]
public class TableCellLabel : UITextList
{
	const float SCROLL_UPDATE_PERIOD = 2.0f;
	const int DEFAULT_MAX_CELL_WIDTH = 10;
	const int DEFAULT_VISIBLE_LINES = 2;

	public int MaxCellWidth;
	public int NumberOfVisibleLines;
	public float AutoScrollSpeed = 0.5f;
	public Color BackgroundColor = Color.white;
	public Color AlternateColor = Color.white;

	private string _primarycellText = string.Empty;
	private string _secondaryCellText = string.Empty;
	private bool _swapTextPending = false;
	private bool _autoScrollText = false;
	private float _scrollCounter = 0.0f;
	private int _numLines;
	private int _lineCounter = 0;
	
    void Start()
	{
        // A zero from the inspector means the defaults of 10 and 2 are used.
        if (this.MaxCellWidth == 0)
		{
			this.MaxCellWidth = DEFAULT_MAX_CELL_WIDTH;
		}

		if (this.NumberOfVisibleLines == 0)
		{
			this.NumberOfVisibleLines = DEFAULT_VISIBLE_LINES;
		}

		this.textLabel.maxLineCount = 0;
		this._swapTextPending = false;
	}

	// Update is called once per frame
	void Update()
	{
		if (_swapTextPending)
		{
			SwapCellText();
		}

		if (_autoScrollText)
		{
			if (_scrollCounter < SCROLL_UPDATE_PERIOD)
			{
				_scrollCounter += Time.deltaTime;
			}
			else
			{
				_scrollCounter = 0.0f;
				ScrollText();
			}
		}
    }

    public void SetCellText(string cellText)
    {
        _secondaryCellText = cellText;
		_swapTextPending = true;
    }

	private void SwapCellText()
	{
		_primarycellText = _secondaryCellText;
		_swapTextPending = false;
		InitCell();
	}

	/// <summary>
	/// Restarts only the timer and the line count; the visible scroll offset stays until the next
	/// InitCell.
	/// </summary>
	public void ResetCellScroll()
	{
		_lineCounter = 0;
		_scrollCounter = 0.0f;
	}

	/// <summary>
	/// Wraps the text at the list size divided by the label scale to count its lines. With 2
	/// visible lines, 5 wrapped lines turn auto-scroll on, and exactly 2 turn it off.
	/// </summary>
	private void InitCell()
	{
		this.Clear();
		this.mScroll = 0.0f;
		this.Add(_primarycellText);
		string final;
		this.textLabel.font.WrapText(_primarycellText, out final, this.maxWidth / this.textLabel.cachedTransform.localScale.x, this.maxHeight / this.textLabel.cachedTransform.localScale.y, this.textLabel.maxLineCount, this.textLabel.supportEncoding, this.textLabel.symbolStyle);
		var lines = final.Split(new char[] { '\n' });
		this._autoScrollText = this.NumberOfVisibleLines < lines.Length;
		this._numLines = lines.Length;
		this._lineCounter = 0;
		this._scrollCounter = 0.0f;
	}

	void ScrollText()
	{
		// Each step adds AutoScrollSpeed × visible lines × 10 to the scroll: with 0.5 and 2 lines,
		// that is 10 per step. The counter goes 0, 2, 4, 6, so 5 lines take three steps before
		// InitCell resets.
		if (_lineCounter < _numLines)
		{
			this.mScroll += this.AutoScrollSpeed * NumberOfVisibleLines * 10;
			this.UpdateVisibleText();
			_lineCounter += NumberOfVisibleLines;
		}
		else
		{
			if (!_swapTextPending)
			{
				this.InitCell();
			}
		}
	}
}
