using NorlaRio.Stubs;
using Xunit;

// The app and the stand-in phone keep static state, as one phone runs one app: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaRio.Tests
{
    /// <summary>The app launched on the stand-in phone; each action returns what the phone printed.</summary>
    internal sealed class PhoneSession
    {
        private readonly StringWriter _output = new();
        private readonly Phone _phone;

        public PhoneSession(bool networkUp = true)
        {
            _phone = Phone.Launch(_output, networkUp);
            Started = Take();
        }

        public string Started { get; }

        public string Do(string action)
        {
            _phone.Do(action);
            return Take();
        }

        /// <summary>The screen lines: while the action's loads run, then after they end.</summary>
        public static string[] Screens(string printed) =>
            printed.Split(Environment.NewLine).Where(line => line.StartsWith("screen: ")).ToArray();

        private string Take()
        {
            var printed = _output.ToString();
            _output.GetStringBuilder().Clear();
            return printed;
        }
    }
}
