/*
 * Connects to an MQTT broker over TLS 1.2, accepting only a certificate whose public key matches a
 * pinned value. On every connect it subscribes to a fixed set of event topics. Each incoming JSON
 * message is acknowledged on the "delivered" topic and its event type is turned into one of four
 * change flags, or an immediate logout. A one-second timer then reads and clears the flags and
 * publishes one expire-data command per set flag. The flags are the only state shared between the
 * MQTT receive handler and the timer callback.
 */
using Newtonsoft.Json.Linq;
using MQTTnet;
using MQTTnet.Client.Options;
using MQTTnet.Diagnostics;
using MQTTnet.Exceptions;
using LorbeRel.Teams.Domain.Api;
using LorbeRel.Teams.Domain.Api.Models;
using LorbeRel.Teams.Domain.ApiNotify;
using LorbeRel.Teams.Domain.Events;
using LorbeRel.Teams.Domain.Exceptions;
using LorbeRel.Teams.Domain.Log;
using LorbeRel.Teams.Domain.ThreatBlock;
using LorbeRel.Teams.Domain.Timer;
using LorbeRel.Teams.Domain.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client;

namespace LorbeRel.Teams.Infrastructure.ApiNotify
{
	public class MqttNotificationsService : IApiNotificationsService
	{
		private readonly ILog _log;
		private readonly IEvents _events;
		private readonly ITimer _timer;
		private readonly IMqttClient _mqttClient;
		private readonly IUser _user;

		/// <summary>
		/// The certificate check compares against this exact string, so a broker certificate with
		/// any other key is rejected.
		/// </summary>
		private const string PinnedPublicKey =
			"3082010A0282010100E0C2F589585057115A4287F74D6F80A4EAF89FE720A11BD48F61BBDEA256972E9C4B9741FED81F5150424FB1AE0EFA94488F01A66ED08D69ACBE9AFFAF7A7D4827ECC7385ACF82682AF10A2892144E3FD68F84C609701C80CBC9025FE91F57FF238D59B98B63F63E3523FCD2D854083F58533061D1CC396877CA16359FB0336E71062C4D672B8A9F50023AB73AF52B9C33374E94BD7C364C17AC895606C1AF8D1A08D2AB8EF424CB65FE720856938CEC81D053D42337CF72FE1D4019E541E6AA9153F93D4931E8F1B456861115CF3A855D09364BF98A8226D9AFA6F155F44D670A0254F2E335C2C38EF76BE556726D9A4263D3D9BA5C801EBF30BFC794561D7D0203010001";

		/// <summary>
		/// These are ints holding 0 or 1 rather than bools so that Interlocked.CompareExchange can
		/// read and clear them in one step; PublishMessage sets them to 1 and PublishMessageQueue
		/// resets them to 0.
		/// </summary>
		private int _gatewaysChanged;
		private int _userServicesChanged;
		private int _userRemoteSettingsChanged;
		private int _threatBlockDnsChanged;

		public MqttNotificationsService(ILog log, IEvents events, ITimer timer, IUser user)
		{
			_log = log;
			_events = events;
			_timer = timer;
			_user = user;
			// The handlers are attached here, before any connect, so SubscribeTopics runs each
			// time the client connects.
			_mqttClient = new MqttFactory().CreateMqttClient();

			_mqttClient.UseApplicationMessageReceivedHandler(OnMessageReceived);

			_mqttClient.UseConnectedHandler(SubscribeTopics);
			_mqttClient.UseDisconnectedHandler(e => Disconnected?.Invoke(this, e));

			// Forwards every MQTTnet log message into _log at Info level, with its own level,
			// source and thread id included in the text.
			MqttNetGlobalLogger.LogMessagePublished += (sender, e) => _log.Info($"[{e.LogMessage.Level}] {e.LogMessage.Source} ({e.LogMessage.ThreadId}): {e.LogMessage.Message}", e.LogMessage.Exception);
		}

		public event EventHandler<EventArgs> Disconnected;

		public async Task StartListening(NotificationTokens notificationTokens, string clientId)
		{
			// A clean session means the broker keeps no subscriptions between connections, which
			// is why SubscribeTopics runs again on each connect.
			var options = new MqttClientOptionsBuilder()
				.WithClientId(clientId)
				.WithTcpServer(notificationTokens.Endpoint.Host, notificationTokens.Endpoint.Port)
				.WithCredentials(notificationTokens.Username, notificationTokens.Password)
				.WithCleanSession(true)
				.WithKeepAlivePeriod(TimeSpan.FromMinutes(1))
				.WithTls(
					new MqttClientOptionsBuilderTlsParameters
					{
						UseTls = true,
						SslProtocol = SslProtocols.Tls12,
						CertificateValidationHandler = CertificateValidationHandler
					})
				.Build();

			try
			{
				await _mqttClient.ConnectAsync(options);
			}
			catch (Exception e) when (e is MqttCommunicationException || e is MqttProtocolViolationException || e is OperationCanceledException || e is NullReferenceException || e is InvalidOperationException)
			{
				throw new MqttException(e, _log.Warn);
			}
		}

		public async Task Stop()
		{
			// Stop does nothing when the client is not connected, and the listed disconnect errors
			// are logged and swallowed.
			if (_mqttClient.IsConnected)
			{
				try
				{
					await _mqttClient.DisconnectAsync();
				}
				catch (Exception e) when (e is NullReferenceException || e is MqttCommunicationException || e is ObjectDisposedException)
				{
					_log.Info($"MQTTnet.MqttClient.DisconnectAsync() exception", e);
				}
			}
		}

		private void OnMessageReceived(MqttApplicationMessageReceivedEventArgs e)
		{
			// A null or empty payload yields a null message, and the null-conditional indexers
			// below then give null ids instead of throwing; non-empty text that is not JSON makes
			// JObject.Parse throw before any acknowledgement.
			string payload = e.ApplicationMessage?.Payload != null ? Encoding.UTF8.GetString(e.ApplicationMessage.Payload) : null;
			var message = !string.IsNullOrEmpty(payload) ? JObject.Parse(payload) : default;

			// For example, {"message":{"data":{"event":{"type":"lorberel_teams.setting.saved"}}}}
			// gives that type string and a null messageId.
			string eventType = message?["message"]?["data"]?["event"]?["type"]?.Value<string>();
			string messageId = message?["message"]?["data"]?["metadata"]?["message_id"]?.Value<string>();

			_log.Info($"Got '{eventType}' ({messageId})");

			// The returned task is not awaited, so the acknowledgement runs on the thread pool
			// while the event is mapped; messages with unknown or missing types are acknowledged
			// too.
			AcknowledgeMessage(messageId);
			PublishMessage(eventType);
		}

		/// <summary>
		/// Sends {"message_id":id} as compact JSON with at-least-once QoS; any failure is only
		/// logged, so the caller never sees it.
		/// </summary>
		private Task AcknowledgeMessage(string messageId)
		{
			return Task.Run(async () =>
			{
				try
				{
					var confirmation = new JObject
					{
						["message_id"] = messageId
					};

					var result = await _mqttClient.PublishAsync(new MqttApplicationMessageBuilder()
						.WithTopic("delivered")
						.WithPayload(Encoding.UTF8.GetBytes(confirmation.ToString(Newtonsoft.Json.Formatting.None)))
						.WithAtLeastOnceQoS()
						.Build());
					_log.Info($"Confirm result {result.ReasonCode} ({messageId})");
				}
				catch (Exception ex)
				{
					// ignoring failed confirmations
					_log.Warn("Exception, while acknowledging message, ignoring.", ex);
				}
			});
		}

		/// <summary>
		/// Each known type sets one or two flags; removed or suspended members log the user out at
		/// once instead of setting a flag; null or unknown types set nothing but still schedule the
		/// timer.
		/// </summary>
		private void PublishMessage(string eventType)
		{
			switch (eventType)
			{
				case "lorberel_teams.gateway.created":
				case "lorberel_teams.gateway.removed":
				case "lorberel_teams.gateway.updated":
				case "lorberel_teams.server.activated":
				case "lorberel_teams.server.created":
				case "lorberel_teams.server.gateway_attached":
				case "lorberel_teams.server.gateway_detached":
				case "lorberel_teams.server.updated":
				case "lorberel_teams.server.removed":
				case "lorberel_teams.team.gateway_attached":
				case "lorberel_teams.team.gateway_detached":
				case "lorberel_teams.team.member_attached":
				case "lorberel_teams.team.member_detached":
					_gatewaysChanged = 1;
					break;
				case "lorberel_teams.subscription.created":
				case "lorberel_teams.subscription.renewed":
				case "lorberel_teams.subscription.updated":
					_userServicesChanged = 1;
					break;
				case "lorberel_teams.setting.saved":
					_userRemoteSettingsChanged = 1;
					break;
				case "lorberel_teams.member.activated":
					_userServicesChanged = 1;
					_gatewaysChanged = 1;
					break;
				case "lorberel_teams.member.removed":
				case "lorberel_teams.member.suspended":
					_user.Logout();
					break;
				case "lorberel_teams.dns_server.updated":
					_threatBlockDnsChanged = 1;
					break;
				default:
					// evidently we should not fail on unknown event types just ignore them.
					break;
			}

			// to avoid potential duplication, schedule a quick timer, because potentially multiple settings/services/gateways can change at one time
			_timer.ScheduleOnce(TimeSpan.FromSeconds(1), PublishMessageQueue);
		}

		/// <summary>
		/// async void, so an exception from Publish here is not seen by the timer that calls it;
		/// it is logged here instead of ending the process.
		/// </summary>
		private async void PublishMessageQueue()
		{
			try
			{
				// CompareExchange returns the old value and stores 0 only if it was 1. If
				// gateway.created and member.activated both arrive within the second, this run
				// publishes the Gateway expiry once and the UserService expiry once.
				if (Interlocked.CompareExchange(ref _gatewaysChanged, 0, 1) == 1)
				{
					await _events.Publish(new ExpireDataCmd<List<Gateway>>());
				}

				if (Interlocked.CompareExchange(ref _userServicesChanged, 0, 1) == 1)
				{
					await _events.Publish(new ExpireDataCmd<List<UserService>>());
				}

				if (Interlocked.CompareExchange(ref _userRemoteSettingsChanged, 0, 1) == 1)
				{
					await _events.Publish(new ExpireDataCmd<UserRemoteSettings>());
				}

				if (Interlocked.CompareExchange(ref _threatBlockDnsChanged, 0, 1) == 1)
				{
					await _events.Publish(new ExpireDataCmd<ThreatBlockConfiguration>());
				}
			}
			catch (Exception ex)
			{
				// An exception stops the remaining checks, and any flag not reached stays 1 for a
				// later run to publish.
				_log.Warn("Exception, while publishing the notified changes.", ex);
			}
		}

		private async Task SubscribeTopics(MQTTnet.Client.Connecting.MqttClientConnectedEventArgs e)
		{
			try
			{
				// All eight topics are requested in a single call with at-least-once QoS.
				var result = await _mqttClient.SubscribeAsync(
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("gateway_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("server_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("team_gateway_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("member_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("team_member_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("subscription_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("settings_events").WithAtLeastOnceQoS().Build(),
					new MQTTnet.MqttTopicFilterBuilder().WithTopic("dns_events").WithAtLeastOnceQoS().Build());

				// Produces one line per topic, showing its QoS level and the broker's result code.
				var resultString = string.Join("\r\n", result.Items.Select(i => $"'{i.TopicFilter.Topic}' ({i.TopicFilter.QualityOfServiceLevel}): {i.ResultCode}"));

				_log.Info($"Subscribed:\r\n{resultString}");
			}
			catch (MqttProtocolViolationException exception)
			{
				// This exception is logged at Info and not rethrown; other exceptions propagate to
				// the client's connected handler.
				_log.Info("Subscribed with expected MqttProtocolViolationException: " + exception.Message);
			}
		}

		private bool CertificateValidationHandler(MqttClientCertificateValidationCallbackContext context)
		{
			// GetPublicKeyString returns the key as an uppercase hex string, and the comparison is
			// exact ordinal equality.
			return context.Certificate.GetPublicKeyString() == PinnedPublicKey;
		}
	}
}
