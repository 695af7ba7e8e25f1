/*
 * Queues usage events from any thread and forwards them, one per timer tick, as
 * pageTracker._trackEvent calls run inside a page loaded in the window's WebBrowser. Track only
 * appends to a locked queue. The dispatcher timer drains that queue every 250 ms, once the page
 * has loaded and the script delegate exists. Initialize shows the window and marks it started, and
 * Dispose stops the timer and closes the window only after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SolsaVels.Profiler.BackEnd.Profiles;
using log4net;

namespace SolsaVels.Profiler.Client.Tracking
{
  public partial class TrackingServiceImpl : Window, ITrackingService
  {
    private class TrackingData
    {
        public string Category;
        public string Action;
        public string Label;
        public int? Value;
    }

    /// <summary>
    /// The timer ticks on the window's dispatcher thread, where the browser document can be used.
    /// At one event per tick, ten queued events take about 2.5 seconds to send.
    /// </summary>
    private readonly DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Background)
    {
      Interval = TimeSpan.FromMilliseconds(250)
    };

    /// <summary>
    /// Shared between Track callers and the timer tick, so every access locks on the list itself.
    /// </summary>
    private readonly LinkedList<TrackingData> tracking = new LinkedList<TrackingData>();
    
    /// <summary>
    /// Null until the page finishes loading; ticks before then leave the queue untouched.
    /// </summary>
    Action<string> script;
    private readonly ILog logger = LogManager.GetLogger(typeof(TrackingServiceImpl));
    private bool started;

    public TrackingServiceImpl()
    {
      InitializeComponent();
      Browser.LoadCompleted += BrowserOnLoadCompleted;

      var uri = new Uri("http://" + Profile.Current.ShortName + ".analytics.example");
        // If navigation throws, the timer is never started, so queued events stay in the list.
        try
        {
            Browser.Navigate(uri);
            timer.Tick += TimerOnTick;
            timer.Start();
        }
        catch (Exception er)
        {
            logger.Error("Could not navigate to " + uri,er);
        }
    }

    private void TimerOnTick(object sender, EventArgs eventArgs )
    {
      
        if (script == null)
            return;
        try
        {
            TrackingData current;
            lock (tracking)
            {
                if (tracking.Count == 0)
                    return;
                var node = tracking.First;
                current = node.Value;
                // The event is removed before its script runs, so an event whose call throws is
                // logged and not retried.
                tracking.RemoveFirst();
            }
            var category = EscapeForScript(current.Category);
            var action = EscapeForScript(current.Action);
            var label = EscapeForScript(current.Label);
            // A null Value sends two or three arguments, depending on Label. With a Value, the
            // label is always included: category "ui", action "open", no label and value 5 produce
            // 'ui','open','',5, because concatenating the null escaped label adds nothing.
            if (current.Value == null)
            {
                if (current.Label != null)
                    script("pageTracker._trackEvent('" + category + "','" + action + "','" + label + "');");
                else
                    script("pageTracker._trackEvent('" + category + "','" + action + "');");
            }
            else
            {
                script("pageTracker._trackEvent('" + category + "','" + action + "','" + label + "'," + current.Value + ");");
            }
        }
        catch (Exception e)
        {
            logger.Error("Tracking service tick failed", e);
        }
    }

    private static string EscapeForScript(string text)
    {
        if (text == null)
            return null;
        // Backslashes are escaped first, so the backslashes added for quotes and line breaks are
        // not doubled again. For example, it's becomes it\'s inside the single-quoted literal.
        return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    private void BrowserOnLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
        var document = Browser.Document;
        // The loaded page must contain a head element, because First throws on an empty result.
        var head = ((System.Collections.IEnumerable) Invoke(document, "getElementsByTagName", "head")).Cast<object>().First();
        var scriptEl = Invoke(document, "createElement", "script");
        Invoke(head, "appendChild", scriptEl);
        // Every later call replaces the text of this one injected element with the statement
        // wrapped in a JavaScript try/catch that ignores errors.
        script = s => Set(scriptEl, "text", "try \r\n{ \r\n" + s + "\r\n}\r\ncatch(err)\r\n{\r\n // ignore\r\n}");
    }
    
    private static void Set(object target, string name, object value)
    {
        // The members of the browser's document objects are reached late-bound through reflection
        // on their runtime type.
        target.GetType().InvokeMember(name, System.Reflection.BindingFlags.SetProperty, null, target, new[] { value });
    }
    
    private static object Invoke(object target, string method, params object[] args)
    {
        return target.GetType().InvokeMember(method, System.Reflection.BindingFlags.InvokeMethod, null, target, args);
    }

    public void Dispose()
    {
      // Does nothing unless Initialize ran, and resetting started makes a second call a no-op.
      if (!started)
          return;
      started = false;
      timer.Stop();
      Close();
    }

    public void Track(string category, string action)
    {
      Track(category, action, null, null);
    }

    public void Track(string category, string action, string label)
    {
      Track(category, action, label, null);
    }

    /// <summary>
    /// All overloads end here. Any thread may call it, because the list is locked.
    /// </summary>
    public void Track(string category, string action, string label, int? value)
    {
      lock(tracking)
      {
        tracking.AddLast(new TrackingData
        {
          Action = action,
          Category = category,
          Label = label,
          Value = value
        });
      }
    }

    public void Initialize()
    {
      started = true;
      Show();
    }
  }
}
