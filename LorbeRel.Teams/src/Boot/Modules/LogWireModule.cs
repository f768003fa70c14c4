/*
 * Gives each component whose constructor takes an ILog its own logger, initialised with that
 * component's concrete type name. When a registration is attached, the concrete type's
 * constructors are scanned; if any takes ILog, a middleware is added at the start of parameter
 * selection. It appends a parameter that resolves ILog and calls Init on it, so each component
 * gets a logger named after itself.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using LorbeRel.Teams.Domain.Log;
using System;
using System.Linq;
using System.Reflection;
using Module = Autofac.Module;
using ILog = LorbeRel.Teams.Domain.Log.ILog;
namespace LorbeRel.Teams.Boot.Modules
{
	public class LogWireModule : Module
	{
		protected override void AttachToComponentRegistration(
			IComponentRegistryBuilder componentRegistry,
			IComponentRegistration registration)
		{
			// LimitType is the most specific type the activator produces, so constructor scanning
			// works on the concrete class.
			var limit = registration.Activator.LimitType;

			if (HasConstructorDependencyOnLogger(limit))
				registration.PipelineBuilding += (sender, pipeline) =>
				{
					pipeline.Use(PipelinePhase.ParameterSelection, MiddlewareInsertionMode.StartOfPhase, InjectLoggerViaConstructor);
				};
		}

		private bool HasConstructorDependencyOnLogger(Type type)
			=> type.GetConstructors()
				.SelectMany(constructor =>
					constructor
						.GetParameters()
						.Where(parameter => parameter.ParameterType == typeof(ILog)))
				.Any();

		private static void InjectLoggerViaConstructor(ResolveRequestContext c, Action<ResolveRequestContext> next)
		{
			var typeName = c.Registration.Activator.LimitType.Name;

			// The new parameter is appended after those already present, so a caller-supplied
			// parameter that matches ILog is tried first.
			c.ChangeParameters(
				c
					.Parameters
					.Append(
						new ResolvedParameter(
							(parameter, context) => parameter.ParameterType == typeof(ILog),
							(parameter, context) => CreateLogFor(context, typeName))));

			next(c);
		}

		/// <summary>
		/// Relies on ILog resolving to a new instance each time; with a shared instance every
		/// component would re-Init the same logger.
		/// </summary>
		private static ILog CreateLogFor(IComponentContext c, string typeName)
		{
			var log = c.Resolve<ILog>();

			log.Init(typeName);

			return log;
		}
	}
}
