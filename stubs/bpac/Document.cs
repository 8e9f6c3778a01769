// Stand-in for the Brother b-PAC SDK (COM library "bpac" driving Brother label printers), which no
// package registry here serves. No printer is driven: a Document opens a template file, takes the text
// given to its objects, and each print job appends those values, once per copy, to
// "BrotherLabelPrints.txt" beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace bpac
{
    public enum PrintOptionConstants
    {
        bpoDefault = 0,
    }

    public interface IObject
    {
        string Text { get; set; }
    }

    public interface IPrinter
    {
        string GetMediaName();
    }

    public class Document
    {
        private static readonly string OutputFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrotherLabelPrints.txt");

        private readonly List<TextObject> _objects = new List<TextObject>();
        private readonly Dictionary<int, string> _indexedTexts = new Dictionary<int, string>();
        private readonly PrinterInfo _printer = new PrinterInfo();
        private string _templatePath;
        private StringBuilder _job;

        public IPrinter Printer => _printer;

        public bool Open(string filePath)
        {
            Close();
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return false;
            _templatePath = filePath;
            return true;
        }

        public bool Close()
        {
            _templatePath = null;
            _objects.Clear();
            _indexedTexts.Clear();
            _job = null;
            return true;
        }

        public bool SetPrinter(string printerName, bool fitPage)
        {
            _printer.Name = printerName ?? "";
            return true;
        }

        public bool SetMediaByName(string mediaName, bool fitPage)
        {
            _printer.MediaName = mediaName ?? "";
            return true;
        }

        /// <summary>
        /// The template's text object of that name (kept for the next print); null while no template is open.
        /// </summary>
        public IObject GetObject(string objectName)
        {
            if (_templatePath == null)
                return null;
            var found = _objects.FirstOrDefault(o => o.Name == objectName);
            // A name the template lacks gets a new empty text object here, unlike b-PAC, whose
            // GetObject gives null for a name the template does not hold. This stub never reads
            // the template file, so any name is accepted.
            if (found == null)
            {
                found = new TextObject(objectName);
                _objects.Add(found);
            }
            return found;
        }

        public bool SetText(int index, string text)
        {
            if (_templatePath == null)
                return false;
            _indexedTexts[index] = text ?? "";
            return true;
        }

        public bool StartPrint(string docName, PrintOptionConstants option)
        {
            if (_templatePath == null)
                return false;
            _job = new StringBuilder();
            return true;
        }

        public bool PrintOut(int copyCount, PrintOptionConstants option)
        {
            if (_job == null)
                return false;
            for (int copy = 1; copy <= copyCount; copy++)
            {
                _job.AppendLine($"--- {DateTime.Now:yyyy-MM-dd HH:mm:ss} label {copy}/{copyCount}; template {_templatePath}; printer {_printer.Name}; media {_printer.MediaName}");
                foreach (var o in _objects)
                    _job.AppendLine($"{o.Name}: {o.Text}");
                foreach (var pair in _indexedTexts.OrderBy(p => p.Key))
                    _job.AppendLine($"[{pair.Key}]: {pair.Value}");
            }
            return true;
        }

        public bool EndPrint()
        {
            if (_job == null)
                return false;
            File.AppendAllText(OutputFile, _job.ToString(), Encoding.UTF8);
            _job = null;
            return true;
        }

        private sealed class TextObject : IObject
        {
            public TextObject(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public string Text { get; set; } = "";
        }

        private sealed class PrinterInfo : IPrinter
        {
            public string Name { get; set; } = "";

            public string MediaName { get; set; } = "";

            public string GetMediaName() => MediaName;
        }
    }
}
