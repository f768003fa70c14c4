/*
 * Adapts a Serilog Logger to ILog by writing each call as a structured Serilog event. Each event
 * carries a Context property that Init sets. UiAction calls are written at Information level,
 * tagged "[UiAction]" in the template. Dispose hands the Logger's disposal to the thread pool so
 * the caller can await it.
 */
using LorbeRel.Teams.Domain.Analytics.Requests;
using LorbeRel.Teams.Domain.Log;
using Serilog.Core;
using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace LorbeRel.Teams.Infrastructure.Log
{
    public class SerilogAdapter : ILog
    {
        private readonly Logger _logger;
        
        /// <summary>
        /// Until Init is called, every entry is tagged "Unknown". Init only replaces this string,
        /// so calling it again changes the tag for all later entries.
        /// </summary>
        private string _context = "Unknown";

        public SerilogAdapter(Logger seriLogger)
        {
            _logger = seriLogger;
        }

        public void Init(string context)
        {
            _context = context;
        }
        
        public void Info(string message = null, Exception exception = null)
        {
            // The named placeholders become Serilog properties, so the context and message can be
            // filtered separately. The exception is passed straight through, and it is null when
            // the caller gives none.
            _logger.Information(exception, "{Context}: {message}", _context, message);
        }

        public void Warn(string message = null, Exception exception = null)
        {
            _logger.Warning(exception, "{Context}: {message}", _context, message);
        }

        public void Error(string message = null, Exception exception = null)
        {
            _logger.Error(exception, "{Context}: {message}", _context, message);
        }

        public void Fatal(string message = null, Exception exception = null)
        {
            _logger.Fatal(exception, "{Context}: {message}", _context, message);
        }

        public void UiAction(UiIntent intent, string details)
        {
            _logger.Information("{Context}: [UiAction] {intent} {details}", _context, intent, details);
        }

        public void UiAction(UiIntent intent)
        {
            _logger.Information("{Context}: [UiAction] {intent}", _context, intent);
        }

        public void UiAction(AnalyticEventBase analyticEvent)
        {
            // The event is logged through its ToString output as one string property, not as a
            // destructured object. The bracket tag is left empty here.
            _logger.Information("{Context}: [] {eventInfo}", _context, analyticEvent.ToString());
        }

        public Task Dispose()
        {
            // Disposing a Serilog Logger flushes its sinks. Running it in Task.Run keeps that work
            // off the caller's thread.
            return Task.Run(() => { _logger.Dispose(); });
        }
    }
}
