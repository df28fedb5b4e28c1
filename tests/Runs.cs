using System;
using System.Collections.Generic;
using System.IO;
using Windows.UI.Xaml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a program on the headless platform. Each step is a line that the user types, or an action
/// that runs on the UI thread when the program next waits for the user.
/// </summary>
internal class Runs : TextReader
{
    private readonly Queue<object> steps;

    private Runs(object[] steps)
    {
        this.steps = new Queue<object>(steps);
    }

    /// <summary>Returns what the screen printed.</summary>
    public static string Run(Action start, params object[] steps)
    {
        var screen = new StringWriter();
        TextReader input = Console.In;
        TextWriter output = Console.Out;
        Console.SetIn(new Runs(steps));
        Console.SetOut(screen);
        try
        {
            start();
        }
        finally
        {
            Console.SetIn(input);
            Console.SetOut(output);
        }
        return screen.ToString();
    }

    public static T Find<T>(string name)
    {
        return (T)Window.Current.Content.FindName(name);
    }

    /// <summary>The screen shows these lines in this order.</summary>
    public static void InOrder(string screen, params string[] lines)
    {
        int at = 0;
        foreach (string line in lines)
        {
            at = ("\n" + screen).IndexOf("\n" + line + "\n", at);
            Assert.True(at >= 0, "not in order: " + line + "\n" + screen);
            at += line.Length;
        }
    }

    public override string ReadLine()
    {
        while (this.steps.Count > 0 && this.steps.Peek() is Delegate action)
        {
            this.steps.Dequeue();
            action.DynamicInvoke();
        }
        return this.steps.Count > 0 ? (string)this.steps.Dequeue() : null;
    }
}
