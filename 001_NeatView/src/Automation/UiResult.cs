/*
 * Carries the result of an operation: Success sets Ok, Fail records a code and optional text, and
 * With adds named values to Data and returns the same instance so calls can chain.
 */
using System.Collections.Generic;

namespace NeatView.Automation
{
    public class UiResult
    {
        public bool Ok { get; private set; }
        public string Error { get; private set; }   // machine code
        public string Message { get; private set; } // friendly text
        public Dictionary<string, object> Data { get; private set; }
        /// <summary>
        /// Data is created here and has no other setter, so With can write to it straight away.
        /// </summary>
        private UiResult() { Data = new Dictionary<string, object>(); }

        public static UiResult Success() => new UiResult { Ok = true };
        public static UiResult Fail(string error, string message = null)
            => new UiResult { Ok = false, Error = error, Message = message };

        public UiResult With(string name, object value)
        {
            Data[name] = value;
            return this;
        }
    }
}
