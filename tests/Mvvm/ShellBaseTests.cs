/*
 * Tests ShellBase through a minimal subclass. Setting CurrentContent gives the content a back
 * reference to the shell and raises PropertyChanged only on a real change. Error messages sent
 * through the content reach the injected IMessageService by their matching overload. Disposing the
 * shell disposes its content and clears CurrentContent. The recording service prefixes each entry
 * with the overload that received it.
 */
using System;
using System.Collections.Generic;
using Brirodor.Mvvm.ViewModel;
using Xunit;

namespace Brirodor.Tests.Mvvm
{
    public class ShellBaseTests
    {
        private class RecordingMessageService : IMessageService
        {
            public readonly List<string> Shown = new List<string>();

            public void ShowErrorMessage(string text) { Shown.Add("text:" + text); }

            public void ShowErrorMessage(Exception exception) { Shown.Add("exception:" + exception.Message); }

            /// <summary>
            /// An AggregateException's InnerException is its first inner exception, so the message
            /// of the wrapped exception is recorded.
            /// </summary>
            public void ShowErrorMessage(AggregateException aggregatedException) { Shown.Add("aggregate:" + aggregatedException.InnerException.Message); }
        }

        private class Shell : ShellBase
        {
            public Shell(IMessageService messageService) : base(messageService) { }
        }

        private class Content : ViewModelBase
        {
            public bool Disposed;

            protected override void Dispose(bool disposing)
            {
                // Keeping the disposing flag shows that the shell disposed the content through
                // Dispose, since a finalizer would pass false.
                Disposed = disposing;
                base.Dispose(disposing);
            }
        }

        [Fact]
        public void ContentGetsTheShellAndIsAnnounced()
        {
            var shell = new Shell(new RecordingMessageService());
            var changed = new List<string>();
            shell.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var content = new Content();

            shell.CurrentContent = content;
            // Assigning the same content again must raise no second CurrentContent event, as the
            // expected list of two names checks.
            shell.CurrentContent = content;
            shell.ApplicationName = "Update";

            Assert.Same(shell, content.Shell);
            Assert.Same(content, shell.CurrentContent);
            Assert.Equal(new[] { "CurrentContent", "ApplicationName" }, changed);
        }

        [Fact]
        public void ErrorMessagesReachTheMessageService()
        {
            var service = new RecordingMessageService();
            var shell = new Shell(service);
            var content = new Content();
            shell.CurrentContent = content;

            content.Shell.ShowErrorMessage("text");
            content.Shell.ShowErrorMessage(new InvalidOperationException("single"));
            // The AggregateException goes to its own overload and not to the Exception one, as the
            // "aggregate:" prefix shows.
            content.Shell.ShowErrorMessage(new AggregateException(new InvalidOperationException("inner")));

            Assert.Equal(new[] { "text:text", "exception:single", "aggregate:inner" }, service.Shown);
        }

        [Fact]
        public void DisposingTheShellDisposesItsContent()
        {
            var shell = new Shell(new RecordingMessageService());
            var content = new Content();
            shell.CurrentContent = content;

            shell.Dispose();

            Assert.True(content.Disposed);
            Assert.Null(shell.CurrentContent);
        }
    }
}
