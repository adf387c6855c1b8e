// Stand-in for the HAL's Brarito.HAL.Core library: errors, command and program results, ranges and helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Brarito.HAL.Core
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

        public override string ToString()
        {
            return Code + ": " + Description;
        }
    }

    public class ErrorList : List<Error>
    {
        public bool ContainsError()
        {
            return Exists(e => !e.IsWarning);
        }
    }

    /// <summary>The answer to a command sent to the HAL; it succeeds when it carries no error.</summary>
    public class HardwareCommandResult
    {
        public HardwareCommandResult()
        {
            Errors = new ErrorList();
            CommandMessages = new List<string>();
        }

        public bool Success
        {
            get { return !Errors.ContainsError(); }
        }

        public ErrorList Errors { get; private set; }
        public List<string> CommandMessages { get; private set; }
    }

    /// <summary>What the scanner made of a location: a barcode, EMPTY, UNKNOWN (unreadable or not yet read) or UNDEFINED.</summary>
    public class ItemIdentifier
    {
        public ItemIdentifier(string rawResult)
        {
            RawResult = rawResult;
        }

        public string RawResult { get; private set; }
        public string Metadata { get; set; }

        public string Barcode
        {
            get { return IsEmpty() || IsUnknown() || RawResult == "UNDEFINED" ? null : RawResult; }
        }

        public bool IsEmpty()
        {
            return RawResult == "EMPTY";
        }

        public bool IsUnknown()
        {
            return RawResult == "UNKNOWN";
        }

        public override string ToString()
        {
            return RawResult;
        }
    }

    public class ProgramResult
    {
        public int ID { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public int Deck { get; set; }
        public int Slot { get; set; }
        public ItemIdentifier ItemID { get; set; }
        public ItemIdentifier PreviousItem { get; set; }
        public DateTime TimeStamp { get; set; }
        public DateTime? ReturnTime { get; set; }
    }

    public class Range
    {
        public Range(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; private set; }
        public int End { get; private set; }
    }

    public class SyncRange
    {
        public SyncRange(int startDeck, int endDeck, Range slots)
        {
            StartDeck = startDeck;
            EndDeck = endDeck;
            Slots = slots;
        }

        public int StartDeck { get; private set; }
        public int EndDeck { get; private set; }
        public Range Slots { get; private set; }
    }

    public static class FileHelper
    {
        /// <summary>Deletes the file if it is there; a failure to delete is ignored.</summary>
        public static void SafeDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public class RuntimeService
    {
        private static readonly RuntimeService s_instance = new RuntimeService();

        public static RuntimeService Instance
        {
            get { return s_instance; }
        }

        /// <summary>The folder of the program that runs.</summary>
        public string AssemblyDirectory
        {
            get { return Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? typeof(RuntimeService).Assembly).Location); }
        }
    }
}
