/*
 * Builds a string from the characters Unity reports as typed each frame, but only between
 * BeginCapture and EndCapture. Update must be called every frame while capturing. Backspace
 * removes the last character, return and newline are only logged, and every other character is
 * appended. GetString and SetString read or replace the buffer at any time, and EndCapture stops
 * collecting while keeping the text.
 */
using UnityEngine;

namespace Ralritor.Infrastructure
{
    public class KeyboardStringCapture : IStringInput
    {
        private bool _isCapturing;
        private string _accInput;

        public bool IsOverlay { get { return false; } }

        public void BeginCapture(string initialString)
        {
            // Null becomes empty so that backspace's Length check works on the first frame.
            _accInput = string.IsNullOrEmpty(initialString) ? string.Empty : initialString;
            _isCapturing = true;
        }

        public void Update()
        {
            if (_isCapturing)
            {
                // Input.inputString holds only the characters typed during the current frame.
                var captured = Input.inputString;
                for (int i = 0; i < captured.Length; i++)
                {
                    var nextChar = captured[i];
                    // For example, buffer "ab" with input "c\b\b" goes "abc", then "ab", then "a".
                    if (nextChar == "\b"[0])
                    {
                        // Backspace on an empty buffer is ignored.
                        if (_accInput.Length != 0)
                        {
                            _accInput = _accInput.Substring(0, _accInput.Length - 1);
                        }
                    }
                    else if (nextChar == "\n"[0] || nextChar == "\r"[0])
                    {
                        Debug.Log("Entered 'return' or 'newline' on the keyboard");
                    }
                    else
                    {
                        _accInput += nextChar;
                    }
                }
            }
        }

        public string GetString()
        {
            return _accInput;
        }

        public void SetString(string value)
        {
            // Unlike BeginCapture, the value is not converted from null to empty here.
            _accInput = value;
        }

        public string EndCapture()
        {
            _isCapturing = false;
            return _accInput;
        }

        internal static IStringInput Create()
        {
            return new KeyboardStringCapture();
        }
    }
}
