/*
 * Implements ILog on top of a Serilog logger. Each entry is written as "Context: message" at the
 * matching Serilog level, with any exception attached.
 */
using System;
using LorbeRel.Teams.VpnService.Log;
using Serilog;

namespace LorbeRel.Teams.VpnService.Log
{
    public class SerilogAdapter : ILog
    {
        private readonly Serilog.Core.Logger _logger;
        /// <summary>
        /// The value stays "Unknown" until Init is called. Init may be called repeatedly, and later
        /// entries use the most recent value.
        /// </summary>
        private string _context = "Unknown";

        public SerilogAdapter(Serilog.Core.Logger seriLogger)
        {
            _logger = seriLogger;
        }

        public void Init(string context)
        {
            _context = context;
        }
        
        public void Info(string message = null, Exception exception = null)
        {
            // The message goes in as a property value, not as the template, so any braces inside
            // it are not parsed as placeholders.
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
    }
}
