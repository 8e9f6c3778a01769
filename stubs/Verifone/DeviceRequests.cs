/*
 * Stand-in for the card terminal SDK (the VIM API of the P400 payment terminal), which no package
 * registry serves: what the terminal asks of the register while it works (show a text, print a
 * text, ask for input). The stand-in terminal itself is in VimApi.cs.
 */
using System.Collections.Generic;
using Verifone.Vim.Api.Common.Content;

namespace Verifone.Vim.Api.DeviceRequests.Display
{
    public enum DisplayFormatType
    {
        Text,
        PlainText = Text
    }

    public enum DisplayDeviceType
    {
        CashierDisplay
    }

    public class DisplayContent
    {
        public DisplayFormatType? Format { get; internal set; }
        public ContentText Text { get; internal set; }
    }

    public class DisplayOutput
    {
        public DisplayDeviceType DeviceType { get; internal set; }
        public DisplayContent Content { get; internal set; }
    }

    /// <summary>A text the terminal asks the register to show to the cashier.</summary>
    public class DisplayRequestData
    {
        public DisplayRequestData(string plainText)
        {
            DisplayOutput = new List<DisplayOutput>
            {
                new DisplayOutput
                {
                    DeviceType = DisplayDeviceType.CashierDisplay,
                    Content = new DisplayContent { Format = DisplayFormatType.Text, Text = new ContentText(plainText) }
                }
            };
        }

        public List<DisplayOutput> DisplayOutput { get; }
    }
}

namespace Verifone.Vim.Api.DeviceRequests.Print
{
    public interface IPrintReceiver
    {
    }

    public class PrintContent
    {
        public ContentText Text { get; internal set; }
    }

    /// <summary>A text the terminal asks the register to print.</summary>
    public class PrintRequestData
    {
        public PrintRequestData(string plainText)
        {
            Content = new PrintContent { Text = new ContentText(plainText) };
        }

        public PrintContent Content { get; }
    }
}

namespace Verifone.Vim.Api.DeviceRequests.Input
{
    public interface IInputReceiver
    {
    }

    public class InputRequestData
    {
    }

    public class InputRequestAbortedData
    {
    }
}
