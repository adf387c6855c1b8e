// Stand-in for the kiosk engine's component model: the error list that every engine call returns.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarito.Core;

namespace Brarito.KioskEngine.ComponentModel
{
    public class Error
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Details { get; set; }
        public bool IsWarning { get; set; }

        public static Error NewError(string code, string description, string details)
        {
            return new Error { Code = code, Description = description, Details = details };
        }

        public static Error NewError(string code, string description, Exception exception)
        {
            return NewError(code, description, exception == null ? null : exception.ToString());
        }

        public static Error NewWarning(string code, string description, string details)
        {
            return new Error { Code = code, Description = description, Details = details, IsWarning = true };
        }

        public override string ToString()
        {
            return string.Format("{0} {1}: {2} {3}", IsWarning ? "Warning" : "Error", Code, Description, Details);
        }
    }

    public class ErrorList : List<Error>
    {
        public ErrorList()
        {
        }

        public ErrorList(IEnumerable<Error> errors) : base(errors)
        {
        }

        /// <summary>True when any entry is an error rather than a warning.</summary>
        public bool ContainsError()
        {
            return this.Any(e => !e.IsWarning);
        }

        public void ToLogHelper()
        {
            foreach (var error in this)
                LogHelper.Instance.Log(error.ToString());
        }
    }
}
