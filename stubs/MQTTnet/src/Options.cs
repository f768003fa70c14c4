// Stand-in for MQTTnet 3.0.16 (namespace MQTTnet.Client.Options): the connection options that
// LorbeRel.Teams.Infrastructure's MqttNotificationsService builds.
using System;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace MQTTnet.Client.Options
{
    /// <summary>
    /// These properties are internal here, while MQTTnet's options are public, so outside code can
    /// set them only through the builder.
    /// </summary>
    public class MqttClientOptions
    {
        internal string ClientId { get; set; } = "";

        internal string Host { get; set; }

        internal int Port { get; set; }

        internal string Username { get; set; }

        internal string Password { get; set; }

        internal bool CleanSession { get; set; } = true;

        internal TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);

        internal MqttClientOptionsBuilderTlsParameters Tls { get; set; }
    }

    public class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions _options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            _options.ClientId = clientId ?? "";
            return this;
        }

        public MqttClientOptionsBuilder WithTcpServer(string host, int port)
        {
            _options.Host = host;
            _options.Port = port;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string username, string password)
        {
            _options.Username = username;
            _options.Password = password;
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool cleanSession)
        {
            _options.CleanSession = cleanSession;
            return this;
        }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan keepAlivePeriod)
        {
            _options.KeepAlivePeriod = keepAlivePeriod;
            return this;
        }

        public MqttClientOptionsBuilder WithTls(MqttClientOptionsBuilderTlsParameters parameters)
        {
            _options.Tls = parameters;
            return this;
        }

        public MqttClientOptions Build()
        {
            if (string.IsNullOrEmpty(_options.Host))
            {
                throw new InvalidOperationException("The options need a server.");
            }

            return _options;
        }
    }

    public class MqttClientOptionsBuilderTlsParameters
    {
        public bool UseTls { get; set; }

        public SslProtocols SslProtocol { get; set; } = SslProtocols.Tls12;

        /// <summary>
        /// Decides whether the server's certificate is accepted; when not set, the system's own
        /// validation decides.
        /// </summary>
        public Func<MqttClientCertificateValidationCallbackContext, bool> CertificateValidationHandler { get; set; }
    }

    /// <summary>
    /// MQTTnet's context also carries the chain, the SslPolicyErrors and the channel options. This
    /// stub passes the certificate alone, so a handler cannot see the system's verdict.
    /// </summary>
    public class MqttClientCertificateValidationCallbackContext
    {
        internal MqttClientCertificateValidationCallbackContext(X509Certificate certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate Certificate { get; }
    }
}
