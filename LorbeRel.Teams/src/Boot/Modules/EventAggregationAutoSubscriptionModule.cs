/*
 * Subscribes each newly activated component that implements IListen to the IEvents aggregator, and
 * unsubscribes it when its activation scope is disposed. A middleware step is attached to the
 * resolve pipeline of every registration. It lets activation finish, tests the instance, and gives
 * the scope a disposable that performs the unsubscribe.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using Autofac.Util;
using LorbeRel.Teams.Domain.Events;
using System;

namespace LorbeRel.Teams.Boot.Modules
{
    public sealed class EventAggregationAutoSubscriptionModule : Module
    {
        protected override void AttachToComponentRegistration(IComponentRegistryBuilder registry, IComponentRegistration registration)
        {
            registration.PipelineBuilding += (sender, pipeline) => pipeline.Use(PipelinePhase.Activation, MiddlewareInsertionMode.EndOfPhase, SubscribeListener);
        }

        private static void SubscribeListener(ResolveRequestContext c, Action<ResolveRequestContext> next)
        {
            // The rest of the pipeline runs first, so c.Instance is already set when it is
            // inspected below.
            next.Invoke(c);

            if (!(c.Instance is IListen handler))
            {
                return;
            }

            var eventAggregator = c.ActivationScope.Resolve<IEvents>();
            eventAggregator.Subscribe(handler);


            var disposable = new DisposableAction(() => eventAggregator.Unsubscribe(handler));
            // For a SingleInstance listener the activation scope is the root container, so the
            // listener stays subscribed until the container itself is disposed.
            c.ActivationScope.Disposer.AddInstanceForDisposal(disposable);
        }

        private class DisposableAction : Disposable
        {
            public DisposableAction(Action action)
            {
                Action = action;
            }

            private Action Action { get; }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    Action.Invoke();
                }
            }
        }
    }
}
