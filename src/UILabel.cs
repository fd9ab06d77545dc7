using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// A label component, which applies a TextMesh font and size and produces a best fit string to fit a provided
/// bounding box. Note that the key is to provide it with a TextMesh so it can measure the size of the text.
/// </summary>
[ExecuteInEditMode]
public class UILabel : MonoBehaviour
{
	/// <summary>
	/// The UIFont that gets rendered.
	/// </summary>
	[SerializeField, HideInInspector]
		private UIFont _uiFont;

		/// <summary>
		/// TextMesh that will be used to calculate font sizes etc.
		/// </summary>
	[HideInInspector, SerializeField]
	private TextMesh _textMesh;

		/// <summary>
		/// MeshRenderer attached to the above TextMesh.
		/// </summary>
	[HideInInspector, SerializeField]
	private MeshRenderer _meshRenderer;

	/// <summary>
	/// If present, a box that represents the max dimensions of the text.
	/// </summary>
	[SerializeField, HideInInspector]
	private Bounds _bounds;

	/// <summary>
	/// The initial size of the font.
	/// </summary>
	private float _initialSize;

	/// <summary>
	/// True when we've done initialisation.
	/// </summary>
	private bool _initialised;

	/// <summary>
	/// False if the contents are multi-line.
	/// </summary>
     [HideInInspector, SerializeField]
    private bool _isSingleLine = true;

	/// <summary>
	/// True if we only resize if we are outside of the bounds.
	/// </summary>
    [HideInInspector, SerializeField]
    private bool _resizeOnlyIfOutsideBounds = true;

	/// <summary>
	/// Contains hash of character sizes.
	/// </summary>
    private Hashtable _charSizes = new Hashtable();

	/// <summary>
	/// Public accessor for _bounds.
	/// </summary>
	public Bounds Bounds
	{
		get { return _bounds; }
		set { _bounds = value; }
	}

		/// <summary>
		/// Public accessor for IsSingleLine.
		/// </summary>
        public bool IsSingleLine
        {
            get { return _isSingleLine; }
            set { _isSingleLine = value; }
        }

		/// <summary>
		/// True if the current bounds of the text extend outside of our stipulated bounds.
		/// </summary>
		public bool IsOutsideBounds
		{
			// Compares against the renderer's world-space bounds, so _bounds must be kept in world
			// space too; PerformBestFit moves its centre onto the text before testing.
			get { return !Bounds.Contains(_textMesh.renderer.bounds); }
		}

	/// <summary>
	/// If true, then we will only resize the text if it is outside the bounds, otherwise always resize.
	/// </summary>
    public bool ResizeOnlyIfOutsideBounds
    {
        get { return _resizeOnlyIfOutsideBounds; }
        set { _resizeOnlyIfOutsideBounds = value; }
    }

		/// <summary>
		/// Gets/sets the desired UIFont.
		/// </summary>
	public UIFont UIFont
	{
		get { return _uiFont; }
		set
		{
			if (_uiFont != value && value != null)
			{
				_uiFont = value;
				// Only a non-null font that differs from the current one triggers a refresh;
				// assigning null is ignored and keeps the old font.
				Refresh();
				// Widths measured with the old font no longer hold.
				_charSizes.Clear();
				getSizeOfSpace();
			}
		}
	}

	/// <summary>
	/// Gets/sets the text and refreshes.
	/// </summary>
     public string Text
     {
         get { return _textMesh.text; }
         set 
         {
             _textMesh.text = value;
             // Initialise runs after the new text is set, so on first use the space and 'a' widths
             // are measured with whatever character size is current at that moment.
             Initialise();

             // If we've been init'd, then we can use this to make sure our line wrap and font size calcs happen
             PerformBestFit();
         }
     }

		/// <summary>
		/// Gets the text mesh we are using.
		/// </summary>
		public TextMesh TextMesh
		{
			get { return _textMesh; }
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
	void Start()
	{
		Initialise();
	}

		/// <summary>
		/// Instance initialiser.
		/// </summary>
	void Initialise()
	{
		if (!_initialised)
		{
            // This is the size PerformBestFit reverts to every time, so scaling never compounds
            // across successive text changes.
            _initialSize = TextMesh.characterSize;

            // Store the space
            getSizeOfSpace();

			_initialised = true;
		}
	}

		/// <summary>
		/// Awake this instance.
		/// </summary>
	void Awake()
	{
		if (_textMesh == null)
		{
			_textMesh = GetComponent<TextMesh>();
		}

		if (_meshRenderer == null)
		{
			_meshRenderer = GetComponent<MeshRenderer>();
		}

		Refresh();
	}

	/// <summary>
	/// Refreshs the label and re-applies the font..
	/// </summary>
	public void Refresh()
	{
		if (_uiFont != null)
		{
			_textMesh.font = _uiFont.UnderlyingFont;
            _meshRenderer.material = _uiFont.RenderMaterial;
        }
	}
    /// <summary>
    /// Gets the size of the space character.
    /// </summary>
    private void getSizeOfSpace()
    {
        string originalText = _textMesh.text;
        _textMesh.text = "a";

        float widthOfA = renderer.bounds.size.x;

        _textMesh.text = "a a";

        // Measures the space by difference: with "a" 0.3 wide and "a a" 0.8 wide, the space is 0.8
        // - 2 * 0.3 = 0.2.
        float widthOfSpace = renderer.bounds.size.x - (2 * widthOfA);

        if (_charSizes.ContainsKey(' '))
            _charSizes[' '] = widthOfSpace;
        else
            _charSizes.Add(' ', widthOfSpace);

        if (_charSizes.ContainsKey('a'))
            _charSizes['a'] = widthOfA;
        else
            _charSizes.Add('a', widthOfA);

        // Measuring overwrote the displayed text, so it is put back before returning.
        _textMesh.text = originalText;

    }

    /// <summary>
    /// Gets the width of a string.
    /// </summary>
    /// <param name="s">The string in question.</param>
    /// <returns>Its width.</returns>
    public float GetTextWidth(string s)
    {
        // Widths are summed from cached per-character sizes, so kerning is ignored and the total
        // is an estimate.
        char[] characters = s.ToCharArray();

        float width = 0;

        char c;

        // Keep track of original text so we can revert to that later
        string originalText = _textMesh.text;

        for (int i = 0; i < characters.Length; i++)
        {
            c = characters[i];

            if (_charSizes.ContainsKey(c))
            {
                width += (float)_charSizes[c];
            }
            else
            {
                // Measures an unseen character by rendering it alone; the width is cached at the
                // current character size and is not refreshed if that size changes later.
                _textMesh.text = string.Empty + c;
                float cWidth = renderer.bounds.size.x;

                // Store the width for future use
                _charSizes.Add(c, cWidth);

                width += cWidth;
            }
        }

        // Revert to original
        _textMesh.text = originalText;

        return width;
    }

    /// <summary>
    /// Gets the width of the current text for this instance of UILabel.
    /// </summary>
    public float Width
    {
        get { return GetTextWidth(_textMesh.text); }
    }

    /// <summary>
    /// Gets the height of the current text for this instance of UILabel.
    /// </summary>
    public float Height
    {
        get { return renderer.bounds.size.y; }
    }

    /// <summary>
    /// Fits this instance of UILabel to the given width.
    /// </summary>
    /// <param name="wantedWidth">The width in question.</param>
    public void FitToWidth(float wantedWidth)
    {
        // If we're already within the wanted width, don't wrap.
        if (Width <= wantedWidth)
            return;

        // Cache the text
        string originalText = _textMesh.text;

        // Remove the text
        _textMesh.text = string.Empty;

        // Split the string based on line breaks.
        string[] existingLines = originalText.Split('\n');

        for (int i = 0; i < existingLines.Length; i++)
        {
            // Each existing line is wrapped on its own, so explicit line breaks are always kept.
            _textMesh.text += wrapLine(existingLines[i], wantedWidth);
            
            if (i != existingLines.Length - 1)
                _textMesh.text += "\n";

        }
    }

    private string wrapLine(string s, float w)
    {
        // A zero width or an empty line is returned unchanged.
        if ((w == 0) || (s.Length <= 0))
            return s;

        char[] characters = s.ToCharArray();

        float charWidth = 0, wordWidth = 0, lineWidth = 0;

        string word = string.Empty, wrappedText = string.Empty;

        // Cache the current text so we can revert later.
        string originalText = _textMesh.text;

        for (int i = 0; i < characters.Length; i++)
        {
            char c = characters[i];

            if (_charSizes.ContainsKey(c))
            {
                charWidth = (float)_charSizes[c];
            }
            else
            {
                _textMesh.text = string.Empty + c;
                charWidth = renderer.bounds.size.x;

                _charSizes.Add(c, charWidth);
            }

            // A word is committed at each space and at the last character, so the final word is
            // placed even without a trailing space.
            if ((c == ' ') || (i == characters.Length - 1))
            {
                // If we're growing the string (i.e. this is for example the last char) then add the char to the last bounding char.
                if (c != ' ')
                {
                    word += c;
                    wordWidth += charWidth;
                }

                // If we can add this word and remain within the wanted wordWidth, do so.
                if (lineWidth + wordWidth < w)
                {
                    lineWidth += wordWidth;
                    wrappedText += word;
                }
                else
                {
                    // The word starts a new line: its leading space becomes the break and the line
                    // width restarts at this word's width.
                    lineWidth = wordWidth;
                    // A word wider than the whole line is not split; it overflows on its own line.
                    wrappedText += word.Replace(" ", "\n");
                }

                // Reset accumulators.
                word = string.Empty;
                wordWidth = 0;
            }

            // Accumulate text and character widths
            word += c;
            wordWidth += charWidth;
        }

        _textMesh.text = originalText;

        return wrappedText;
    }

	/// <summary>
	/// Applies both best fit for line wrapping and best fit for scaling to widhn/height.
	/// </summary>
    public void PerformBestFit()
    {
		// Revert to initial size
        TextMesh.characterSize = _initialSize;

		// Wrapping runs before the bounds check so scaling acts on the wrapped text.
		PerformLineWrap();

		// Centres the target box on the wrapped text so the containment test compares sizes
		// rather than positions.
		_bounds.center = _textMesh.renderer.bounds.center;

		if (IsOutsideBounds)
		{
			PerformScaleToFit();
		}
		else if (!ResizeOnlyIfOutsideBounds)
		{
			PerformScaleToFit();
		}
    }

	/// <summary>
	/// Performs a best fit line wrap to the current bounds.
	/// </summary>
    public void PerformLineWrap()
    {
        if (!IsSingleLine)
        {
            // The 0.2 margin keeps wrapped lines a little inside the box width.
            FitToWidth(Bounds.size.x - 0.2f);
        }
    }

		/// <summary>
		/// Performs the scale to fit for text size to default bounds.
		/// </summary>
    public void PerformScaleToFit()
    {
		// Get our current extents info
		float meshWidth = _meshRenderer.bounds.size.x;
		float meshHeight = _meshRenderer.bounds.size.y;

		// Get our wanted extents and calcuate deltas
		float wantedWidth = _bounds.size.x;
		float wantedHeight = _bounds.size.y;

		// Compute the deltas.
		float deltaX = wantedWidth == 0 ? 0 : meshWidth / wantedWidth;
		// A zero wanted dimension gives a ratio of 0, which is then ignored; if both are zero the
		// size is left alone.
		float deltaY = wantedHeight == 0 ? 0 : meshHeight / wantedHeight;

		// Determine the greatest delta, then set the char height as a proportion of that
		// delta. We subtract 0.01 simply to be a little safer - by default we'd prefer to
		// render a little smaller than possibly overflow.
		if (deltaX > deltaY)
		{
			if (deltaX > 0)
			{
				// Example: text 4 wide in a 2 wide box gives deltaX 2, so size 1 becomes 0.5 -
				// 0.01 = 0.49.
				_textMesh.characterSize = (_textMesh.characterSize / deltaX) - 0.01f;
			}
		}
		else
		{
			if (deltaY > 0)
			{
				_textMesh.characterSize = (_textMesh.characterSize / deltaY) - 0.01f;
			}
		}
    }

	/// <summary>
	/// Fits the label the text mesh.
	/// </summary>
    IEnumerator fitToBounds()
    {
		// Wait a few frames to allow graphic to update
		yield return new WaitForEndOfFrame();
		// Two end-of-frame waits let the renderer bounds pick up the new text before they are
		// measured.
		yield return new WaitForEndOfFrame();

        if (Bounds.size.y == 0 || Bounds.size.x == 0)
        {
            Debug.Log("[UILabel] completed formatting");
            yield break;
        }

		// If we want a single line label, remove newlines
        if (IsSingleLine)
        {
            string cleanText = _textMesh.text;

            cleanText = cleanText.Replace("\n", " ");
            cleanText = cleanText.Replace("\r", " ");

            _textMesh.text = cleanText;
        }

        if (!IsOutsideBounds)
        {
            // Grows one 0.01 step per frame until the text spills out, then steps back once so it
            // fits.
            while (!IsOutsideBounds)
            {
                _textMesh.characterSize += 0.01f;
                yield return null;
            }
			
			_textMesh.characterSize -= 0.01f;
        }
        else
        {
            if (IsSingleLine)
            {
                while (IsOutsideBounds)
                {
                    _textMesh.characterSize -= 0.01f;
                    yield return null;
                }
            }
            else
            {
                // Flatten the text and rebuild it word by word, breaking lines where a word overflows
                string cleanText = _textMesh.text;

                cleanText = cleanText.Replace('\n', ' ');
                cleanText = cleanText.Replace('\r', ' ');

                string[] words = cleanText.Split(' ');
                string text = string.Empty;

                for (int i = 0; i < words.Length; i++)
                {
                    if (string.IsNullOrEmpty(words[i]))
                    {
                        continue;
                    }

                    // Trial render of the line plus the next word to see if it overflows.
                    _textMesh.text = text + words[i];

                    if (IsOutsideBounds)
                    {
                        text = text.TrimEnd(' ');
                        text = text + "\n" + words[i].Trim(' ');
                    }
                    else
                    {
                        text += words[i];
                    }

                    if (i != words.Length - 1)
                    {
                        text += ' ';
                    }
                }

                _textMesh.text = text;

                // Once rewrapped, shrinks one step per frame until the whole block fits.
                while (IsOutsideBounds)
                {
                    _textMesh.characterSize -= 0.01f;
                    yield return null;
                }
            }
        }

        Debug.Log("[UILabel] completed formatting");
    }

	/// <summary>
	/// Called when debugging in the editor.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (_textMesh)
		{
			Bounds actualBounds = _textMesh.renderer.bounds;
			Gizmos.color = IsOutsideBounds ? Color.red : Color.green;
			Gizmos.DrawWireCube(actualBounds.center, actualBounds.size);

			Gizmos.color = Color.blue;
			// The blue box is drawn at the text centre, matching how PerformBestFit centres
			// _bounds.
			Gizmos.DrawWireCube(actualBounds.center, Bounds.size);
		}
	}
}
