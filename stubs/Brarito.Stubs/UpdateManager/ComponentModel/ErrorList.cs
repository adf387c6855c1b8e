// Stand-in for the update manager's error types (Brarito.UpdateManager.ComponentModel ErrorList, Error).
using System;
using System.Collections.Generic;
using Brarito.Core;

namespace Brarito.UpdateManager.ComponentModel
{
    [Serializable]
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

        public static Error NewError(string code, string description, Exception ex)
        {
            return NewError(code, description, ex.ToString());
        }

        public override string ToString()
        {
            return String.Format("{0}: {1} {2}", Code, Description, Details);
        }
    }

    [Serializable]
    public class ErrorList : List<Error>
    {
        public bool ContainsError()
        {
            return this.Exists(e => !e.IsWarning);
        }

        public void ToLogHelper()
        {
            this.ForEach(e => LogHelper.Instance.Log((e.IsWarning ? "WARNING " : "ERROR ") + e));
        }
    }
}
