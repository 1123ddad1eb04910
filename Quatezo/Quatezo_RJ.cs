/*
 * Runs the TLS/SSL handshake for one connection on top of the record layer in the base class,
 * acting as client or server depending on Quatezo_WOD.Quatezo_SJE. Quatezo_YQE starts a handshake:
 * it creates three running hashes and, on the client side, sends a ClientHello. Each incoming
 * handshake record then reaches Quatezo_WQE, which parses it and passes it to the client or server
 * handler. Every handshake message sent or received, except HelloRequest and Finished, is fed into
 * those hashes, which later yield the Finished verify data and the CertificateVerify digest. The
 * handlers keep the hellos, certificates and key material in fields and hand new key states to
 * Quatezo_RQE and Quatezo_SQE. They call Quatezo_XRE only after the peer's Finished has been
 * checked. Sessions are shared across connections through static members of Quatezo_TJ, with each
 * check-then-add done while holding Quatezo_TJ.Quatezo_WTE.
 */
using System;

internal class Quatezo_RJ : Quatezo_PJ {

    /// <summary>
    /// Versions are the two wire bytes, major then minor, read as one number: 3,0 is 0x0300 (SSL
    /// 3.0), 3,1 is TLS 1.0 and 3,2 is TLS 1.1. Checks such as "&lt;= Tls10Version" depend on this
    /// ordering.
    /// </summary>
    private const int Ssl30Version = 0x0300;
    private const int Tls10Version = 0x0301;
    private const int Tls11Version = 0x0302;

    /// <summary>
    /// The owning socket receives every logged handshake event through Quatezo_BRE. It is also
    /// passed to the certificate verifier and to the client certificate request handler.
    /// </summary>
    private TlsSocket _owner;
    /// <summary>
    /// Hashes every handshake message up to this end's own Finished. Once the peer's Finished has
    /// been checked, that message is added to this hash, so it always differs from
    /// _remoteFinishedHash by the peer's Finished. It is cleared and set to null as soon as this
    /// end's verify data has been computed.
    /// </summary>
    private Quatezo_AE _localFinishedHash;
    /// <summary>
    /// Hashes the transcript the peer's Finished must match. It is set to null right after the
    /// check, so later messages, including this end's own Finished, stop reaching it.
    /// </summary>
    private Quatezo_AE _remoteFinishedHash;
    /// <summary>
    /// Covers the transcript up to, but not including, CertificateVerify. The server takes it and
    /// nulls it before hashing a received CertificateVerify. The client signs it after sending
    /// ClientKeyExchange. A server that still holds it at Finished concludes that CertificateVerify
    /// never came.
    /// </summary>
    private Quatezo_AE _certificateVerifyHash;
    /// <summary>
    /// Built from the cipher suite, the side (Quatezo_ZJ.B for server, Quatezo_ZJ.C for client) and
    /// the Quatezo_OSD values of both hellos. Its Quatezo_HOE is filled from a pre-master secret
    /// via Quatezo_IOE or copied from a cached session. Quatezo_KOE must run before Quatezo_GOE and
    /// Quatezo_FOE are read.
    /// </summary>
    private Quatezo_NJ _keyMaterial;
    private bool _resumed;
    private Quatezo_TJ _session;
    private Quatezo_AJ _clientHello;
    private Quatezo_BJ _serverHello;
    private Quatezo_CJ _serverCertificate;
    private Quatezo_FJ _serverKeyExchange;
    private Quatezo_EJ _certificateRequest;
    private Quatezo_GJ _serverHelloDone;
    private Quatezo_CJ _clientCertificate;
    private Quatezo_HJ _clientKeyExchange;
    /// <summary>
    /// Server side only. Holds an RSA key imported from Quatezo_WOD.Quatezo_NLE, used instead of
    /// the certificate key when an exportable RSA suite limits the key size.
    /// </summary>
    private ManagedRsa _temporaryRsaKey;
    /// <summary>
    /// Server side only. Holds the Diffie-Hellman state for a non-RSA key exchange; its private
    /// part is needed again when ClientKeyExchange arrives.
    /// </summary>
    private Quatezo_UD _dhKeyAgreement;
    /// <summary>
    /// Stays null until the peer's Finished has been verified. Quatezo_UTE and Quatezo_ZTE test it
    /// to tell whether a handshake has completed.
    /// </summary>
    private Quatezo_QJ _cipher;

    /// <summary>
    /// Returns the session ID from the ServerHello. It is valid only once _serverHello has been
    /// set, either sent by this server or received by this client.
    /// </summary>
    public byte[] Quatezo_TTE {
        get {
            return _serverHello.Quatezo_ALE;
        }
    }

    /// <summary>
    /// Returns the string key of the completed session, and as a side effect adds the session to
    /// the shared set when no entry exists yet under that key. It returns null when caching is
    /// disabled, when no handshake has completed, or when the server gave an empty session ID.
    /// </summary>
    public string Quatezo_UTE {
        get {
            // With option TlsOptions.B set, sessions are never cached, so no key is returned.
            if ((Quatezo_WOD.Quatezo_Z7A & TlsOptions.B) != 0) {
                return null;
            }

            if (_cipher == null) {
                return null;
            }

            if (_serverHello == null) {
                return null;
            }

            if (_serverHello.Quatezo_ALE.Length == 0) {
                return null;
            }

            // Quatezo_VTE turns session ID bytes into the string key. The same conversion is used
            // for every lookup and insert, so the same bytes always map to the same entry.
            string sessionKey = Quatezo_TJ.Quatezo_VTE(_serverHello.Quatezo_ALE);

            // Holding the lock across the check and the add means two connections finishing at
            // once cannot both insert under the same key.
            lock (Quatezo_TJ.Quatezo_WTE) {
                if (!Quatezo_TJ.Quatezo_DDD(sessionKey)) {
                    Quatezo_TJ.Quatezo_L5C(sessionKey, new Quatezo_TJ(sessionKey, _serverHello.Quatezo_ALE, _keyMaterial.Quatezo_HOE, _serverCertificate, _clientCertificate, _serverHello.Quatezo_SLE));
                }
            }

            return sessionKey;
        }
    }

    /// <summary>
    /// Builds a Quatezo_TJ for the completed handshake the first time it is asked and keeps it in
    /// _session; it does not add it to the shared set. When this server resumed a cached session,
    /// _session already holds that cached entry and it is returned unchanged.
    /// </summary>
    public Quatezo_TJ Quatezo_ZTE() {
        if (_cipher == null) {
            return null;
        }

        if (_serverHello == null) {
            return null;
        }

        if (_serverHello.Quatezo_ALE.Length == 0) {
            return null;
        }

        if (_session == null) {
            string sessionKey = Quatezo_TJ.Quatezo_VTE(_serverHello.Quatezo_ALE);
            _session = new Quatezo_TJ(sessionKey, _serverHello.Quatezo_ALE, _keyMaterial.Quatezo_HOE, _serverCertificate, _clientCertificate, _serverHello.Quatezo_SLE);
        }

        return _session;
    }

    public Quatezo_QJ Quatezo_A7A {
        get {
            return _cipher;
        }
    }

    /// <summary>
    /// Returns the server's certificate chain. On a resumed handshake the chain comes from the
    /// cached session rather than from a Certificate message.
    /// </summary>
    public CertificateChain Quatezo_XTE {
        get {
            Quatezo_CJ certificate = _serverCertificate;
            if (certificate == null) {
                return null;
            }
            return certificate.Quatezo_HAD;
        }
    }

    /// <summary>
    /// On the server, a client that sent an empty chain leaves _clientCertificate null, so this
    /// returns null. On the client, the chain built at ServerHelloDone may be empty, and that empty
    /// chain is returned.
    /// </summary>
    public CertificateChain Quatezo_YTE {
        get {
            Quatezo_CJ certificate = _clientCertificate;
            if (certificate == null) {
                return null;
            }
            return certificate.Quatezo_HAD;
        }
    }

    public Quatezo_RJ(TlsSocket owner, BaseSocket channel, TlsParameters parameters)
        : base(owner, channel, parameters) {
        _owner = owner;

        // Quatezo_TJ.Quatezo_STE is a static call made on every construction, before any handshake
        // starts.
        Quatezo_TJ.Quatezo_STE();
    }

    /// <summary>
    /// Passes a chain to the configured verifier and turns any result other than OK into a
    /// TlsSslException that carries a matching alert code. It is used both for the server chain,
    /// with the configured host name, and for a client chain, with a null host name.
    /// </summary>
    private void VerifyCertificate(string hostName, CertificateChain certificates) {
        Quatezo_HK result;
        try {
            if (certificates.Quatezo_Z9C > 0) {
                Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "Verifying server certificate ('{0}').", certificates[0].Quatezo_U5C());
            }
            // An exception thrown inside the verifier is logged and rewrapped, so callers only
            // ever see TlsSslException from this method.
            result = Quatezo_WOD.Quatezo_CUE.Quatezo_OJE(_owner, hostName, certificates);
        }
        catch (Exception ex) {
            Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "Certificate verification failed: {0}", ex);
            throw new Quatezo.Net.TlsSslException("An exception occured in certificate verifier.", ex);
        }

        Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "Certificate verification result: {0}", result);
        if (result != Quatezo_HK.OK) {
            Quatezo_LJ alert;
            string message;

            switch (result) {
                case Quatezo_HK.Bad:
                    message = "Server certificate was rejected by the verifier because it is bad.";
                    alert = Quatezo_LJ.BadCertificate;
                    break;
                case Quatezo_HK.Unsupported:
                    message = "Server certificate was rejected by the verifier because it is unsupported.";
                    alert = Quatezo_LJ.UnsupportedCertificate;
                    break;
                case Quatezo_HK.Revoked:
                    message = "Server certificate was rejected by the verifier because it is revoked.";
                    alert = Quatezo_LJ.CertificateRevoked;
                    break;
                case Quatezo_HK.Expired:
                    message = "Server certificate was rejected by the verifier because it has expired.";
                    alert = Quatezo_LJ.CertificateExpired;
                    break;
                case Quatezo_HK.UnknownCA:
                    message = "Server certificate was rejected by the verifier because of an unknown certificate authority.";
                    alert = Quatezo_LJ.UnknownCA;

                    // SSL 3.0 defines no unknown_ca alert, so under that version the result is
                    // reported as CertificateUnknown instead.
                    if (_serverHello.Quatezo_ZME == Ssl30Version) {
                        alert = Quatezo_LJ.CertificateUnknown;
                    }
                    break;
                case Quatezo_HK.HostNameMismatch: {
                        string commonName = null;

                        // The common name is used only to build the message. An empty chain, or a
                        // first certificate with no common name, shows "(n/a)".
                        if (certificates.Quatezo_Z9C > 0) {
                            commonName = certificates[0].Quatezo_Z5C();
                        }

                        if (commonName == null) {
                            commonName = "(n/a)";
                        }

                        message = string.Format("Server certificate was rejected by the verifier because the certificate's common name '{0}' does not match the hostname '{1}'.", commonName, hostName);
                        alert = Quatezo_LJ.CertificateUnknown;
                    }
                    break;
                default:
                    message = "Server certificate was rejected by the verifier because of other problem.";
                    alert = Quatezo_LJ.CertificateUnknown;
                    break;
            }

            new Quatezo_VI(Quatezo_MJ.Fatal, alert);
            throw new Quatezo.Net.TlsSslException(alert, message);
        }
    }

    /// <summary>
    /// Which handler runs depends on whether this end is configured as client (Quatezo_ZJ.C) or
    /// server.
    /// </summary>
    protected override void Quatezo_WQE(byte[] buffer, int offset, int count) {
        // Quatezo_A3C parses the record at buffer[offset..offset+count]. A null result means the
        // type was not recognised, and the handshake is aborted with UnexpectedMessage.
        Quatezo_XI message = Quatezo_XI.Quatezo_A3C(buffer, offset, count);
        if (message == null) {
            throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, "Received unknown handshake message.");
        }

        if (Quatezo_WOD.Quatezo_SJE == Quatezo_ZJ.C) {
            ProcessClientHandshakeMessage(buffer, offset, count, message);
        }
        else {
            ProcessServerHandshakeMessage(buffer, offset, count, message);
        }
    }

    /// <summary>
    /// Server-side state machine: it reacts to ClientHello by sending the server's whole first
    /// flight, then collects the client's Certificate, ClientKeyExchange, CertificateVerify and
    /// Finished. Message types this side does not handle (E, F, G) are only hashed and logged.
    /// </summary>
    private void ProcessServerHandshakeMessage(byte[] buffer, int offset, int count, Quatezo_XI message) {
        // HelloRequest and Finished are not hashed on arrival. CertificateVerify is hashed only
        // after the CertificateVerify hash has been detached, so the digest the client signed does
        // not include its own message.
        Quatezo_AE verifyHash = null;
        switch (message.Quatezo_JAA) {
            case Quatezo_KJ.A:
            case Quatezo_KJ.J:
                break;
            case Quatezo_KJ.H:
                verifyHash = _certificateVerifyHash;
                _certificateVerifyHash = null;
                UpdateHandshakeHashes(buffer, offset, count);
                break;
            default:
                UpdateHandshakeHashes(buffer, offset, count);
                break;
        }

        switch (message.Quatezo_JAA) {
            case Quatezo_KJ.A: // HelloRequest
                _owner.Quatezo_BRE(Quatezo_HI.HelloRequest, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                break;
            case Quatezo_KJ.B: { // ClientHello
                    _clientHello = (Quatezo_AJ)message;
                    _owner.Quatezo_BRE(Quatezo_HI.ClientHello, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    byte[] sessionId = null;
                    int sessionCipher = -1;

                    // A non-empty session ID in the ClientHello asks for resumption. It succeeds
                    // only if Quatezo_Z2B finds an entry under the derived key; otherwise
                    // sessionId stays null and a full handshake follows.
                    if (_clientHello.Quatezo_ALE.Length > 0) { // Client asks to resume a session
                        string requestedKey = Quatezo_TJ.Quatezo_VTE(_clientHello.Quatezo_ALE);
                        _session = Quatezo_TJ.Quatezo_Z2B(requestedKey);
                        if (_session != null) {
                            _resumed = true;
                            sessionId = _session.Quatezo_UTE;
                            sessionCipher = _session.Quatezo_SUE;
                            _owner.Quatezo_BRE(Quatezo_HI.ResumingCachedSession, Quatezo_II.A, DebugLevel.Info);
                        }
                    }

                    // Draws random 32-byte IDs, the maximum TLS session ID length, until one's key
                    // is absent from the shared set. Quatezo_TUE is called for it while the lock
                    // is still held, so no other thread can claim that key between the check and
                    // the call.
                    if (sessionId == null) { // Generate a new unique session ID
                        sessionId = new byte[32];
                        while (true) {
                            Quatezo_XH.Quatezo_EJE(sessionId, 0, 32);
                            string newKey = Quatezo_TJ.Quatezo_VTE(sessionId);
                            lock (Quatezo_TJ.Quatezo_WTE) {
                                if (!Quatezo_TJ.Quatezo_DDD(newKey)) {
                                    Quatezo_TJ.Quatezo_TUE(newKey);
                                    break;
                                }
                            }
                        }
                    }

                    // sessionCipher is -1 unless a cached session was found, in which case the
                    // ServerHello is built with that session's ID and Quatezo_SUE value.
                    _serverHello = new Quatezo_BJ(Quatezo_WOD, _clientHello, sessionCipher, sessionId);
                    SendProtocolMessage(_serverHello);
                    _owner.Quatezo_BRE(Quatezo_HI.ServerHello, Quatezo_II.B, DebugLevel.Verbose, _serverHello);
                    Quatezo_WRE();

                    // Abbreviated handshake: keys come from the cached master secret, and the
                    // server sends ChangeCipherSpec and Finished immediately, before the client's.
                    // Because _localFinishedHash is then null and _resumed is true, the Finished
                    // branch later checks the client's Finished without sending another one.
                    if (_resumed) {
                        _serverCertificate = _session.Quatezo_XTE;
                        _clientCertificate = _session.Quatezo_YTE;

                        // Only Quatezo_HOE is copied from the session. Quatezo_KOE then expands it
                        // with the new hello values, so fresh keys come out even though the master
                        // secret is reused.
                        _keyMaterial = new Quatezo_NJ(_serverHello.Quatezo_A7A, Quatezo_ZJ.B, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD);
                        _keyMaterial.Quatezo_HOE = _session.Quatezo_HOE;
                        _keyMaterial.Quatezo_KOE();

                        Quatezo_RQE = _keyMaterial.Quatezo_GOE;
                        Quatezo_SQE = _keyMaterial.Quatezo_FOE;

                        Quatezo_WI resumedChangeCipherSpec = new Quatezo_WI();
                        SendProtocolMessage(resumedChangeCipherSpec);
                        _owner.Quatezo_BRE(Quatezo_HI.ChangeCipherSpec, Quatezo_II.B, DebugLevel.Verbose, resumedChangeCipherSpec);
                        Quatezo_WRE();

                        byte[] resumedVerifyData = _keyMaterial.Quatezo_LPE(_localFinishedHash, Quatezo_ZJ.B);
                        _localFinishedHash.Clear();
                        _localFinishedHash = null;

                        Quatezo_IJ resumedFinished = new Quatezo_IJ(resumedVerifyData);
                        _owner.Quatezo_BRE(Quatezo_HI.Finished, Quatezo_II.B, DebugLevel.Verbose, resumedFinished);
                        SendProtocolMessage(resumedFinished);
                        Quatezo_WRE();
                        break;
                    }

                    // Anonymous key exchange (Quatezo_DK.E) sends no server certificate.
                    if (_serverHello.Quatezo_A7A.Quatezo_XSE != Quatezo_DK.E) {
                        _serverCertificate = new Quatezo_CJ(Quatezo_WOD.Quatezo_XB);
                        SendProtocolMessage(_serverCertificate);
                        _owner.Quatezo_BRE(Quatezo_HI.Certificate, Quatezo_II.B, DebugLevel.Verbose, _serverCertificate);
                        Quatezo_WRE();
                    }

                    // Both are reset so that leftovers from an earlier handshake on this
                    // connection cannot be reused. _serverKeyExchange itself is not reset here.
                    _temporaryRsaKey = null;
                    _dhKeyAgreement = null;

                    // With RSA key exchange, a ServerKeyExchange is sent only for an exportable
                    // suite (Quatezo_WOE) whose certificate key exceeds the limit Quatezo_WSE. For
                    // example, a Quatezo_T7C value of 1024 against a limit of 512 makes the server
                    // offer the temporary key; otherwise the client encrypts to the certificate
                    // key.
                    if (_serverHello.Quatezo_A7A.Quatezo_XSE == Quatezo_DK.B) {
                        if (_serverHello.Quatezo_A7A.Quatezo_WOE && Quatezo_WOD.Quatezo_XB[0].Quatezo_T7C() > _serverHello.Quatezo_A7A.Quatezo_WSE) {
                            _temporaryRsaKey = new ManagedRsa();
                            _temporaryRsaKey.ImportParameters(Quatezo_WOD.Quatezo_NLE);
                            var rsaPublicKey = _temporaryRsaKey.ExportParameters(false);
                            _serverKeyExchange = new Quatezo_FJ(Quatezo_WOD.Quatezo_XB[0], rsaPublicKey, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD);
                        }
                    }
                    else {
                        // Every other key exchange uses Diffie-Hellman with the configured P and
                        // G. The arrays are cloned so the message does not share the arrays held
                        // in Quatezo_WOD.Quatezo_OLE. Y is the server's public value.
                        _dhKeyAgreement = new Quatezo_UD();
                        Quatezo_VD dhParameters = new Quatezo_VD();
                        dhParameters.P = (byte[])Quatezo_WOD.Quatezo_OLE.P.Clone();
                        dhParameters.G = (byte[])Quatezo_WOD.Quatezo_OLE.G.Clone();
                        _dhKeyAgreement.Quatezo_RUD(dhParameters);
                        dhParameters.Y = _dhKeyAgreement.Quatezo_V5C();

                        // For non-anonymous suites the parameters are signed with the first
                        // certificate and both hello values. The anonymous form carries the
                        // parameters alone.
                        if (_serverHello.Quatezo_A7A.Quatezo_XSE != Quatezo_DK.E) {
                            _serverKeyExchange = new Quatezo_FJ(Quatezo_WOD.Quatezo_XB[0], dhParameters, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD);
                        }
                        else {
                            _serverKeyExchange = new Quatezo_FJ(dhParameters);
                        }
                    }

                    // _serverKeyExchange is null here only for plain RSA without a temporary key;
                    // that null is what ClientKeyExchange later checks to pick the certificate
                    // key.
                    if (_serverKeyExchange != null) {
                        SendProtocolMessage(_serverKeyExchange);
                        _owner.Quatezo_BRE(Quatezo_HI.ServerKeyExchange, Quatezo_II.B, DebugLevel.Verbose, _serverKeyExchange);
                        Quatezo_WRE();
                    }

                    // A CertificateRequest is sent unless client certificates are turned off
                    // (Quatezo_GK.A). With Quatezo_GK.A, a client Certificate is rejected
                    // outright.
                    if (Quatezo_WOD.Quatezo_VUE != Quatezo_GK.A) {
                        Quatezo_EJ certificateRequest = new Quatezo_EJ(Quatezo_WOD.Quatezo_WUE);
                        SendProtocolMessage(certificateRequest);
                        _owner.Quatezo_BRE(Quatezo_HI.CertificateRequest, Quatezo_II.B, DebugLevel.Verbose, certificateRequest);
                        Quatezo_WRE();
                    }

                    _serverHelloDone = new Quatezo_GJ();
                    SendProtocolMessage(_serverHelloDone);
                    _owner.Quatezo_BRE(Quatezo_HI.ServerHelloDone, Quatezo_II.B, DebugLevel.Verbose, _serverHelloDone);
                    Quatezo_WRE();
                }
                break;
            case Quatezo_KJ.C: { // ServerHello
                    _owner.Quatezo_BRE(Quatezo_HI.ServerHello, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                    throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, string.Format("Received {0} from a client.", "ServerHello"));
                }
            // The message is stored before the mode check. An empty chain is turned into null, so
            // every later test treats "sent nothing" and "sent an empty Certificate" the same way.
            case Quatezo_KJ.D: { // Certificate
                    _clientCertificate = (Quatezo_CJ)message;
                    _owner.Quatezo_BRE(Quatezo_HI.Certificate, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    if (Quatezo_WOD.Quatezo_VUE == Quatezo_GK.A) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage);
                    }

                    if (_clientCertificate.Quatezo_HAD.Quatezo_Z9C == 0) {
                        _clientCertificate = null;
                    }
                }
                break;
            case Quatezo_KJ.I: { // ClientKeyExchange
                    _clientKeyExchange = (Quatezo_HJ)message;
                    _owner.Quatezo_BRE(Quatezo_HI.ClientKeyExchange, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    // Quatezo_GK.C requires a client certificate; a client that sent none is
                    // refused here.
                    if (Quatezo_WOD.Quatezo_VUE == Quatezo_GK.C && _clientCertificate == null) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.CertificateUnknown);
                    }

                    // Any failure while obtaining the pre-master secret, whether an exception, a
                    // wrong length or a version mismatch, only sets it to null. No alert is sent
                    // at this point.
                    byte[] preMasterSecret;
                    // Anything other than RSA is Diffie-Hellman: the client's public value is
                    // combined with the private state kept from ClientHello.
                    if (_serverHello.Quatezo_A7A.Quatezo_XSE != Quatezo_DK.B) {
                        try {
                            byte[] clientPublicValue = _clientKeyExchange.Quatezo_SNE();
                            preMasterSecret = _dhKeyAgreement.Quatezo_QUD(clientPublicValue);
                            Quatezo_XH.Quatezo_GJE(ref preMasterSecret);
                        }
                        catch {
                            preMasterSecret = null;
                        }
                    }
                    else {
                        try {
                            // A null _serverKeyExchange means no temporary key was offered, so the
                            // secret is recovered with the certificate's key. Otherwise the
                            // temporary key is used once and then cleared.
                            if (_serverKeyExchange == null) {
                                _clientKeyExchange.Quatezo_I9C(_serverHello.Quatezo_ZME, _serverCertificate.Quatezo_HAD[0]);
                            }
                            else {
                                _clientKeyExchange.Quatezo_I9C(_serverHello.Quatezo_ZME, _temporaryRsaKey);
                                _temporaryRsaKey.Clear();
                            }
                            preMasterSecret = _clientKeyExchange.Quatezo_OSD;
                        }
                        catch {
                            preMasterSecret = null;
                        }

                        if (preMasterSecret != null) {
                            // An RSA pre-master secret is always 48 bytes. Any other length is
                            // wiped and discarded.
                            if (preMasterSecret.Length != 48) {
                                Array.Clear(preMasterSecret, 0, preMasterSecret.Length);
                                preMasterSecret = null;
                            }
                            else if ((Quatezo_WOD.Quatezo_Z7A & TlsOptions.E) != 0) {
                                // The first two bytes of the pre-master secret carry the version
                                // the client offered, high byte first: bytes 0x03, 0x01 give
                                // 0x0301, which is TLS 1.0. The check runs only when the
                                // TlsOptions.E flag is set.
                                int clientVersion = (preMasterSecret[0] << 8) + preMasterSecret[1];
                                if (clientVersion != _clientHello.Quatezo_ZME) {
                                    Array.Clear(preMasterSecret, 0, preMasterSecret.Length);
                                    preMasterSecret = null;
                                }
                            }
                        }
                    }

                    if (preMasterSecret == null) { // Continue with a random secret; the handshake fails at Finished
                        preMasterSecret = new byte[48];
                        Quatezo_XH.Quatezo_EJE(preMasterSecret, 0, 48);
                    }

                    // From here on the server-side key states are pending in Quatezo_RQE and
                    // Quatezo_SQE. The client's ChangeCipherSpec must take them up before its
                    // Finished is accepted.
                    _keyMaterial = new Quatezo_NJ(_serverHello.Quatezo_A7A, Quatezo_ZJ.B, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD);
                    _keyMaterial.Quatezo_IOE(preMasterSecret);
                    _keyMaterial.Quatezo_KOE();

                    Quatezo_RQE = _keyMaterial.Quatezo_GOE;
                    Quatezo_SQE = _keyMaterial.Quatezo_FOE;
                }
                break;
            case Quatezo_KJ.H: { // CertificateVerify
                    _owner.Quatezo_BRE(Quatezo_HI.CertificateVerify, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    // Runs only when the client sent a non-empty chain. verifyHash is the snapshot
                    // detached in the first switch, which covers everything before this message.
                    Quatezo_DJ certificateVerify = (Quatezo_DJ)message;

                    if (_clientCertificate == null) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.BadCertificate);
                    }

                    byte[] handshakeHash = _keyMaterial.Quatezo_JPE(verifyHash);

                    // The signature is checked against the digest from Quatezo_JPE using the first
                    // certificate's key and MD5SHA1. Only after that is the whole chain passed to
                    // the verifier.
                    if (!_clientCertificate.Quatezo_HAD[0].Quatezo_U7C(handshakeHash, Quatezo.Security.Certificates.HashAlgorithmType.MD5SHA1, certificateVerify.Quatezo_GCD)) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.BadCertificate);
                    }

                    VerifyCertificate(null, _clientCertificate.Quatezo_HAD);
                }
                break;
            case Quatezo_KJ.J: { // Finished
                    Quatezo_IJ finished = (Quatezo_IJ)message;

                    _owner.Quatezo_BRE(Quatezo_HI.Finished, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    // A non-null Quatezo_RQE, or Quatezo_GOE still equal to
                    // Quatezo_AI.Quatezo_AKE, means the pending keys were never installed, so no
                    // ChangeCipherSpec preceded this Finished.
                    if (Quatezo_RQE != null || Quatezo_GOE == Quatezo_AI.Quatezo_AKE) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, "Received Finished, but the preceeding ChangeCipherSpec was missing.");
                    }

                    // The CertificateVerify branch sets _certificateVerifyHash to null, so a hash
                    // that is still present, together with a client certificate, proves that
                    // message was skipped. Resumed handshakes carry no CertificateVerify and are
                    // exempt.
                    if (!_resumed && _clientCertificate != null && _certificateVerifyHash != null) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, string.Format("Received Finished, but the preceeding {0} was missing.", "CertificateVerify"));
                    }

                    // The expected data is computed with the client label (Quatezo_ZJ.C) from the
                    // transcript that excludes this Finished, then compared with Quatezo_E3C
                    // against what the client sent.
                    byte[] verifyData = _keyMaterial.Quatezo_LPE(_remoteFinishedHash, Quatezo_ZJ.C);

                    _remoteFinishedHash.Clear();
                    _remoteFinishedHash = null;

                    if (!Quatezo_XH.Quatezo_E3C(verifyData, finished.Quatezo_TVD)) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.DecryptError, "Invalid Finished verify data.");
                    }

                    // In a full handshake the server answers after the client's Finished.
                    // ChangeCipherSpec goes out first, then the client's Finished is added to the
                    // hashes; only _localFinishedHash is still non-null, so only it changes. Then
                    // the server's own Finished is computed with Quatezo_ZJ.B.
                    if (!_resumed) {
                        Quatezo_WI changeCipherSpec = new Quatezo_WI();
                        SendProtocolMessage(changeCipherSpec);

                        _owner.Quatezo_BRE(Quatezo_HI.ChangeCipherSpec, Quatezo_II.B, DebugLevel.Verbose, changeCipherSpec);
                        Quatezo_WRE();

                        UpdateHandshakeHashes(buffer, offset, count);

                        verifyData = _keyMaterial.Quatezo_LPE(_localFinishedHash, Quatezo_ZJ.B);

                        _localFinishedHash.Clear();
                        _localFinishedHash = null;

                        finished = new Quatezo_IJ(verifyData);

                        _owner.Quatezo_BRE(Quatezo_HI.Finished, Quatezo_II.B, DebugLevel.Verbose, finished);
                        SendProtocolMessage(finished);

                        Quatezo_WRE();
                    }

                    _cipher = _keyMaterial.Quatezo_A7A;
                    // The Quatezo_HQE flag is set only for TLS 1.0 or lower, with a cipher where
                    // Quatezo_XOE holds, and only when option TlsOptions.D is off.
                    Quatezo_HQE = ((Quatezo_WOD.Quatezo_Z7A & TlsOptions.D) == 0) && _keyMaterial.Quatezo_A7A.Quatezo_XOE && (_serverHello.Quatezo_ZME <= Tls10Version);

                    // A session is added to the shared set only after a full handshake has
                    // verified both Finished messages, and only when caching is enabled. A resumed
                    // session is already present.
                    if (!_resumed && (Quatezo_WOD.Quatezo_Z7A & TlsOptions.B) == 0) {
                        lock (Quatezo_TJ.Quatezo_WTE) {
                            string sessionKey = Quatezo_TJ.Quatezo_VTE(_serverHello.Quatezo_ALE);
                            Quatezo_TJ.Quatezo_L5C(sessionKey, new Quatezo_TJ(sessionKey, _serverHello.Quatezo_ALE, _keyMaterial.Quatezo_HOE, _serverCertificate, _clientCertificate, _serverHello.Quatezo_SLE));
                        }
                    }

                    // Quatezo_XRE is called last, after keys, flags and the session entry are all
                    // in place.
                    Quatezo_XRE();
                }
                break;
            default: {
                    // Unknown or unhandled types are logged and otherwise ignored. They have
                    // already been hashed, so they still affect the Finished check.
                    _owner.Quatezo_BRE(Quatezo_HI.UnknownHandshakeMessage, Quatezo_II.C, DebugLevel.Info, buffer, offset, count);
                }
                break;
        }
    }

    /// <summary>
    /// Client-side state machine: it records the server's first flight message by message, acts on
    /// all of it at ServerHelloDone, and checks the server's Finished. Only HelloRequest and
    /// Finished are excluded from hashing on arrival.
    /// </summary>
    private void ProcessClientHandshakeMessage(byte[] buffer, int offset, int count, Quatezo_XI message) {
        switch (message.Quatezo_JAA) {
            case Quatezo_KJ.A:
            case Quatezo_KJ.J:
                break;
            default:
                UpdateHandshakeHashes(buffer, offset, count);
                break;
        }

        switch (message.Quatezo_JAA) {
            case Quatezo_KJ.A: { // HelloRequest
                    _owner.Quatezo_BRE(Quatezo_HI.HelloRequest, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                    // Quatezo_YQE returns at once when Quatezo_VQE reports a handshake in
                    // progress, so a HelloRequest in the middle of a handshake has no effect.
                    Quatezo_YQE();
                }
                break;
            case Quatezo_KJ.B: { // ClientHello
                    _owner.Quatezo_BRE(Quatezo_HI.ClientHello, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                    throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, string.Format("Received {0} from a server.", "ClientHello"));
                }
            case Quatezo_KJ.C: { // ServerHello
                    _serverHello = (Quatezo_BJ)message;

                    _owner.Quatezo_BRE(Quatezo_HI.ServerHello, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    // A server may answer with a lower version than offered. It is accepted only
                    // if that version is one of the three known ones and is allowed by
                    // Quatezo_MLE; for example, a 0x0300 reply is refused when SSL30 is not in the
                    // allowed set.
                    if (_serverHello.Quatezo_ZME != _clientHello.Quatezo_ZME) {
                        Quatezo_YJ allowedVersions = Quatezo_WOD.Quatezo_MLE();

                        switch (_serverHello.Quatezo_ZME) {
                            case Ssl30Version: {
                                    if ((allowedVersions & Quatezo_YJ.SSL30) == 0) {
                                        throw new Quatezo.Net.TlsSslException(Quatezo_MJ.Fatal, Quatezo_LJ.ProtocolVersion, "Disallowed TLS/SSL protocol version.", null);
                                    }
                                }
                                break;
                            case Tls10Version: {
                                    if ((allowedVersions & Quatezo_YJ.TLS10) == 0) {
                                        throw new Quatezo.Net.TlsSslException(Quatezo_MJ.Fatal, Quatezo_LJ.ProtocolVersion, "Disallowed TLS/SSL protocol version.", null);
                                    }
                                }
                                break;
                            case Tls11Version: {
                                    if ((allowedVersions & Quatezo_YJ.TLS11) == 0) {
                                        throw new Quatezo.Net.TlsSslException(Quatezo_MJ.Fatal, Quatezo_LJ.ProtocolVersion, "Disallowed TLS/SSL protocol version.", null);
                                    }
                                }
                                break;
                            default:
                                throw new Quatezo.Net.TlsSslException(Quatezo_MJ.Fatal, Quatezo_LJ.ProtocolVersion, "Unsupported TLS/SSL protocol version.", null);
                        }
                    }

                    // Resumption is detected by the server echoing the offered session ID byte for
                    // byte. In that case the keys come straight from the cached master secret, and
                    // the next expected message is ChangeCipherSpec, then the server's Finished.
                    if (_clientHello.Quatezo_ALE.Length > 0) { // Client indicated we can resume a session
                        if (Quatezo_XH.Quatezo_E3C(_clientHello.Quatezo_ALE, _serverHello.Quatezo_ALE)) { // We can have resumed the session
                            _owner.Quatezo_BRE(Quatezo_HI.ResumingCachedSession, Quatezo_II.A, DebugLevel.Info); // Resuming cached session....

                            // Server used cached session (client session|connection was freed)
                            _serverCertificate = _session.Quatezo_XTE;
                            _keyMaterial = new Quatezo_NJ(_serverHello.Quatezo_A7A, Quatezo_ZJ.C, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD);
                            _keyMaterial.Quatezo_HOE = _session.Quatezo_HOE;
                            _keyMaterial.Quatezo_KOE();

                            Quatezo_RQE = _keyMaterial.Quatezo_GOE;
                            Quatezo_SQE = _keyMaterial.Quatezo_FOE;

                            _resumed = true;
                        }
                        else { // Server selected a different session (we cannot resume the requested session)
                            // Any other ID means a full handshake. _session is dropped so nothing
                            // from the offered session is reused; the client certificate copied in
                            // Quatezo_YQE stays set.
                            _session = null;
                        }
                    }
                }
                break;
            case Quatezo_KJ.D: { // Certificate
                    _serverCertificate = (Quatezo_CJ)message;

                    if (_serverHello.Quatezo_A7A.Quatezo_XSE == Quatezo_DK.E) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, "Received unexpected Certificate while negotiating anonymous cipher.");
                    }

                    _owner.Quatezo_BRE(Quatezo_HI.Certificate, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                }
                break;
            // The key exchange and certificate request are only stored here. Their checks and use
            // wait until ServerHelloDone, when the full first flight is known.
            case Quatezo_KJ.E: { // ServerKeyExchange
                    _serverKeyExchange = (Quatezo_FJ)message;
                    _owner.Quatezo_BRE(Quatezo_HI.ServerKeyExchange, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                }
                break;
            case Quatezo_KJ.F: { // CertificateRequest
                    _certificateRequest = (Quatezo_EJ)message;
                    _owner.Quatezo_BRE(Quatezo_HI.CertificateRequest, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);
                }
                break;
            case Quatezo_KJ.G: { // ServerHello done
                    _serverHelloDone = (Quatezo_GJ)message;

                    _owner.Quatezo_BRE(Quatezo_HI.ServerHelloDone, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    // Everything the client sends in its second flight is decided here: the server
                    // certificate is verified, the key exchange is chosen, and the client sends
                    // its optional Certificate, ClientKeyExchange, optional CertificateVerify,
                    // ChangeCipherSpec and Finished, in that order.
                    Quatezo_DK keyExchangeAlgorithm = _serverHello.Quatezo_A7A.Quatezo_XSE;

                    // Pending key states left over here would mean keys from another negotiation
                    // had not yet been taken up.
                    if (Quatezo_RQE != null || Quatezo_SQE != null) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, "Received ServerHelloDone, but another handshake is already pending.");
                    }

                    Quatezo.Security.Certificates.CertificateWrapper serverCertificate = null;
                    bool keyExchangeExpected = false;

                    // A missing certificate is allowed only for anonymous key exchange, and then a
                    // ServerKeyExchange is required because there is no other source of key
                    // material.
                    if (_serverCertificate == null) {
                        if (keyExchangeAlgorithm != Quatezo_DK.E) {
                            throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, "Received ServerHelloDone, but the certificate was not received from the server.");
                        }

                        keyExchangeExpected = true;
                    }
                    else {
                        VerifyCertificate(Quatezo_WOD.Quatezo_GVE, _serverCertificate.Quatezo_HAD);

                        serverCertificate = _serverCertificate.Quatezo_HAD[0];
                        // This mirrors the server's rule: a key exchange message is expected for
                        // every non-RSA suite, and for an exportable RSA suite whose certificate
                        // key exceeds Quatezo_WSE.
                        keyExchangeExpected = (_serverHello.Quatezo_A7A.Quatezo_XSE != Quatezo_DK.B) ||
                                  (_serverHello.Quatezo_A7A.Quatezo_WOE && serverCertificate.Quatezo_T7C() > _serverHello.Quatezo_A7A.Quatezo_WSE);
                    }

                    ManagedRsa rsaKey = null;
                    byte[] dhSharedSecret = null,
                           dhPublicValue = null;

                    // With no ServerKeyExchange, keyExchangeExpected is false, which only happens
                    // on the branch that set serverCertificate. The pre-master secret is then sent
                    // to the certificate's own RSA key, which must carry the default key algorithm
                    // value.
                    if (_serverKeyExchange == null) {
                        if (keyExchangeExpected) {
                            throw new Quatezo.Net.TlsSslException(Quatezo_LJ.HandshakeFailure, "ServerKeyExchange message was not sent by the server.");
                        }

                        if (serverCertificate.KeyAlgorithm != default(Quatezo.Security.Certificates.PublicKeyAlgorithmType)) {
                            throw new Quatezo.Net.TlsSslException(Quatezo_LJ.BadCertificate);
                        }

                        rsaKey = new ManagedRsa();

                        var certificateKey = serverCertificate.Quatezo_P4C();
                        rsaKey.ImportParameters(certificateKey);
                    }
                    else {
                        if (!keyExchangeExpected) {
                            throw new Quatezo.Net.TlsSslException(Quatezo_LJ.HandshakeFailure, string.Format("Received unexpected {0}.", "ServerKeyExchange"));
                        }

                        // The signature over the parameters and both hello values is checked
                        // against the server certificate. For anonymous suites serverCertificate
                        // is null and there is nothing to check.
                        if ((serverCertificate != null) && !_serverKeyExchange.Quatezo_KNE(serverCertificate, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD)) {
                            throw new Quatezo.Net.TlsSslException(Quatezo_LJ.DecryptError, "Unable to verify ServerKeyExchange signature.");
                        }

                        if (keyExchangeAlgorithm == Quatezo_DK.B) {
                            rsaKey = new ManagedRsa();
                            var exchangeKey = _serverKeyExchange.Quatezo_P4C();

                            // The key size is Quatezo_FJE of the modulus times 8. For example, 64
                            // gives 512, which is refused if Quatezo_WSE is smaller.
                            if (_serverHello.Quatezo_A7A.Quatezo_WOE && ((Quatezo_XH.Quatezo_FJE(exchangeKey.Modulus) * 8) > _serverHello.Quatezo_A7A.Quatezo_WSE)) {
                                throw new Quatezo.Net.TlsSslException(Quatezo_LJ.ExportRestriction, "Invalid key length for exportable cipher.");
                            }

                            rsaKey.ImportParameters(exchangeKey);
                        }
                        else {
                            // The server's public value Y is read before the parameters are passed
                            // to Quatezo_RUD. The client's own public value and the shared secret
                            // come from the same agreement object.
                            var keyAgreement = new Quatezo_UD();
                            var dhParameters = _serverKeyExchange.Quatezo_NNE();

                            var serverPublicValue = dhParameters.Y;
                            keyAgreement.Quatezo_RUD(dhParameters);

                            dhPublicValue = keyAgreement.Quatezo_V5C();
                            dhSharedSecret = keyAgreement.Quatezo_QUD(serverPublicValue);
                            Quatezo_XH.Quatezo_GJE(ref dhSharedSecret);
                        }
                    }

                    // The certificate request handler is called only when no chain is set yet; a
                    // resumed-session chain from Quatezo_YTE skips it. A null or empty answer
                    // becomes an empty chain, so _clientCertificate is never null past this block.
                    if (_certificateRequest != null) {
                        if (_clientCertificate == null) {
                            CertificateChain clientCertificates;

                            try {
                                Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "Client certificate authentication was requested.");
                                clientCertificates = Quatezo_WOD.Quatezo_NVE.Quatezo_XJE(_owner, _certificateRequest.Quatezo_HNE);
                            }
                            catch (Exception ex) {
                                throw new Quatezo.Net.TlsSslException("An exception occured in certificate request handler.", ex);
                            }

                            if (clientCertificates == null || clientCertificates.Quatezo_Z9C == 0) {
                                _clientCertificate = new Quatezo_CJ(new CertificateChain());
                                Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "No suitable client certificate is available.");
                            }
                            else {
                                _clientCertificate = new Quatezo_CJ(clientCertificates);
                                Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "Suitable client certificate is available ('{0}').", clientCertificates[0].Quatezo_U5C());
                            }
                        }

                        // Under TLS 1.0 and later an empty Certificate message is sent. Under SSL
                        // 3.0 an empty chain is replaced by a warning no_certificate alert; for
                        // example, SSL 3.0 with no client certificate sends only that alert.
                        if (_clientCertificate.Quatezo_HAD.Quatezo_Z9C > 0 || _serverHello.Quatezo_ZME >= Tls10Version) {
                            SendProtocolMessage(_clientCertificate);
                            _owner.Quatezo_BRE(Quatezo_HI.Certificate, Quatezo_II.B, DebugLevel.Verbose, _clientCertificate);
                        } else {
                            Quatezo_VI noCertificateAlert = new Quatezo_VI(Quatezo_MJ.Warning, Quatezo_LJ.NoCertificate);
                            SendProtocolMessage(noCertificateAlert);
                            _owner.Quatezo_BRE(Quatezo_HI.Alert, Quatezo_II.B, DebugLevel.Verbose, (Quatezo_UI)noCertificateAlert);
                        }

                        Quatezo_WRE();
                    }

                    // The RSA form is built with the client hello's version, which the server can
                    // compare with the first two bytes of the pre-master secret. Quatezo_F9C
                    // receives the negotiated version and the chosen RSA key.
                    if (rsaKey != null) {
                        _clientKeyExchange = new Quatezo_HJ(_clientHello.Quatezo_ZME);
                        _clientKeyExchange.Quatezo_F9C(_serverHello.Quatezo_ZME, rsaKey);
                    }
                    else {
                        _clientKeyExchange = new Quatezo_HJ(_serverHello.Quatezo_ZME, dhPublicValue, dhSharedSecret);
                    }
                    SendProtocolMessage(_clientKeyExchange);
                    _owner.Quatezo_BRE(Quatezo_HI.ClientKeyExchange, Quatezo_II.B, DebugLevel.Verbose, _clientKeyExchange);

                    // The pre-master secret is read back from the ClientKeyExchange just sent.
                    // Quatezo_KOE derives the keys before CertificateVerify needs Quatezo_JPE.
                    _keyMaterial = new Quatezo_NJ(_serverHello.Quatezo_A7A, Quatezo_ZJ.C, _clientHello.Quatezo_OSD, _serverHello.Quatezo_OSD);
                    _keyMaterial.Quatezo_IOE(_clientKeyExchange.Quatezo_OSD);
                    _keyMaterial.Quatezo_KOE();

                    // A CertificateVerify is sent only for a non-empty chain. The signed hash
                    // covers everything through ClientKeyExchange, because SendProtocolMessage has
                    // already hashed it.
                    if (_clientCertificate != null && _clientCertificate.Quatezo_HAD.Quatezo_Z9C > 0) {
                        Quatezo_UQE(System.Diagnostics.TraceEventType.Information, "Performing client certificate authentication.");
                        var handshakeHash = _keyMaterial.Quatezo_JPE(_certificateVerifyHash);

                        var signature = _clientCertificate.Quatezo_HAD[0].Quatezo_G8C(handshakeHash, Quatezo.Security.Certificates.HashAlgorithmType.MD5SHA1, false);
                        _certificateVerifyHash.Clear();
                        _certificateVerifyHash = null;

                        var certificateVerify = new Quatezo_DJ(signature);
                        SendProtocolMessage(certificateVerify);
                        _owner.Quatezo_BRE(Quatezo_HI.CertificateVerify, Quatezo_II.B, DebugLevel.Verbose, certificateVerify);
                    }

                    // The new key states are handed over before ChangeCipherSpec is sent, so that
                    // the record layer has them when it switches.
                    Quatezo_RQE = _keyMaterial.Quatezo_GOE;
                    Quatezo_SQE = _keyMaterial.Quatezo_FOE;

                    var changeCipherSpec = new Quatezo_WI();
                    SendProtocolMessage(changeCipherSpec);
                    _owner.Quatezo_BRE(Quatezo_HI.ChangeCipherSpec, Quatezo_II.B, DebugLevel.Verbose, (Quatezo_UI)changeCipherSpec);

                    // The hash is nulled before the Finished is sent, so SendProtocolMessage adds
                    // the client's Finished only to _remoteFinishedHash, which is the transcript
                    // the server's Finished is checked against.
                    var verifyData = _keyMaterial.Quatezo_LPE(_localFinishedHash, Quatezo_ZJ.C);
                    _localFinishedHash.Clear();
                    _localFinishedHash = null;

                    var finished = new Quatezo_IJ(verifyData);
                    _owner.Quatezo_BRE(Quatezo_HI.Finished, Quatezo_II.B, DebugLevel.Verbose, finished);
                    SendProtocolMessage(finished);
                    Quatezo_WRE();
                }
                break;
            case Quatezo_KJ.H: { // CertificateVerify
                    _owner.Quatezo_BRE(Quatezo_HI.CertificateVerify, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, string.Format("Received {0} from a server.", "CertificateVerify"));
                }
            case Quatezo_KJ.I: { // ClientKeyExchange
                    _owner.Quatezo_BRE(Quatezo_HI.ClientKeyExchange, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, string.Format("Received {0} from a server.", "ClientKeyExchange"));
                }
            case Quatezo_KJ.J: { // Finished
                    Quatezo_IJ finished = (Quatezo_IJ)message;

                    _owner.Quatezo_BRE(Quatezo_HI.Finished, Quatezo_II.C, DebugLevel.Verbose, buffer, offset, count);

                    if (Quatezo_RQE != null || Quatezo_GOE == Quatezo_AI.Quatezo_AKE) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.UnexpectedMessage, "Received Finished, but the preceeding ChangeCipherSpec was missing.");
                    }

                    // The server's Finished is checked with the server label (Quatezo_ZJ.B). In a
                    // full handshake the client has already sent its own Finished; in a resumed
                    // one it still has to.
                    var verifyData = _keyMaterial.Quatezo_LPE(_remoteFinishedHash, Quatezo_ZJ.B);
                    _remoteFinishedHash.Clear();
                    _remoteFinishedHash = null;

                    if (!Quatezo_XH.Quatezo_E3C(verifyData, finished.Quatezo_TVD)) {
                        throw new Quatezo.Net.TlsSslException(Quatezo_LJ.DecryptError, "Invalid Finished verify data.");
                    }

                    // On resumption the server's Finished is added to the hashes, reaching only
                    // _localFinishedHash because the remote hash was just nulled. The client's
                    // ChangeCipherSpec and Finished follow.
                    if (_resumed) {
                        UpdateHandshakeHashes(buffer, offset, count);

                        var changeCipherSpec = new Quatezo_WI();
                        SendProtocolMessage(changeCipherSpec);

                        _owner.Quatezo_BRE(Quatezo_HI.ChangeCipherSpec, Quatezo_II.B, DebugLevel.Verbose, changeCipherSpec);
                        Quatezo_WRE();

                        verifyData = _keyMaterial.Quatezo_LPE(_localFinishedHash, Quatezo_ZJ.C);

                        _localFinishedHash.Clear();
                        _localFinishedHash = null;

                        finished = new Quatezo_IJ(verifyData);

                        _owner.Quatezo_BRE(Quatezo_HI.Finished, Quatezo_II.B, DebugLevel.Verbose, finished);
                        SendProtocolMessage(finished);

                        Quatezo_WRE();
                    }

                    _cipher = _keyMaterial.Quatezo_A7A;
                    Quatezo_HQE = ((Quatezo_WOD.Quatezo_Z7A & TlsOptions.D) == 0) && _keyMaterial.Quatezo_A7A.Quatezo_XOE && (_serverHello.Quatezo_ZME <= Tls10Version);

                    Quatezo_XRE();
                }
                break;
            default: {
                    _owner.Quatezo_BRE(Quatezo_HI.UnknownHandshakeMessage, Quatezo_II.C, DebugLevel.Info, buffer, offset, count);
                }
                break;
        }
    }

    /// <summary>
    /// The first byte is the alert level and the second the description. A fatal alert from the
    /// peer always aborts with an exception.
    /// </summary>
    protected override void Quatezo_XQE(byte[] buffer, int offset, int count) {
        Quatezo_VI alert = new Quatezo_VI(buffer[offset], buffer[offset + 1]);
        _owner.Quatezo_BRE(Quatezo_HI.Alert, Quatezo_II.C, DebugLevel.Info, buffer, offset, count);

        if (alert.Quatezo_RKE == (byte)Quatezo_MJ.Fatal) {
            throw new Quatezo.Net.TlsSslException(true, string.Format("Fatal error '{0}' has been reported by the remote connection end.", (Quatezo_LJ)alert.Quatezo_CME));
        }

        // Of the non-fatal alerts only CloseNotify gets a reaction, a call to Quatezo_VI with
        // warning level and the same description. Every other warning is only logged.
        switch (alert.Quatezo_CME) {
            case (byte)Quatezo_LJ.CloseNotify: {
                    this.Quatezo_VI((byte)Quatezo_MJ.Warning, alert.Quatezo_CME, false);
                }
                break;
        }
    }

    /// <summary>
    /// Feeds the same bytes to each hash that is still active. A hash stops receiving data once its
    /// owner has nulled it, and which hashes are still active at each step decides which transcript
    /// each one covers.
    /// </summary>
    private void UpdateHandshakeHashes(byte[] buffer, int offset, int count) {
        if (_localFinishedHash != null) {
            _localFinishedHash.TransformBlock(buffer, offset, count, buffer, offset);
        }

        if (_remoteFinishedHash != null) {
            _remoteFinishedHash.TransformBlock(buffer, offset, count, buffer, offset);
        }

        if (_certificateVerifyHash != null) {
            _certificateVerifyHash.TransformBlock(buffer, offset, count, buffer, offset);
        }
    }

    /// <summary>
    /// Serialises the message, hashes it only when its Quatezo_M6D is Quatezo_JJ.C, and then writes
    /// it with Quatezo_VRE. Hashing happens before the write, so the transcript already includes
    /// the message when the next step runs.
    /// </summary>
    private void SendProtocolMessage(Quatezo_UI message) {
        var data = message.Quatezo_Y2C();

        if (message.Quatezo_M6D == Quatezo_JJ.C) {
            UpdateHandshakeHashes(data, 0, data.Length);
        }

        Quatezo_VRE(message.Quatezo_M6D, data, 0, data.Length);
    }

    /// <summary>
    /// Starts a new handshake unless Quatezo_VQE refuses. Fresh hashes are created for every
    /// handshake, including renegotiations. Only the client sends anything here; a server just gets
    /// ready for the ClientHello.
    /// </summary>
    protected override void Quatezo_YQE() {
        bool clientHelloSent = false;
        if (!Quatezo_VQE()) {
            return; // Handshake already pending
        }

        _localFinishedHash = Quatezo_AE.Quatezo_TSC();
        _remoteFinishedHash = Quatezo_AE.Quatezo_TSC();
        _certificateVerifyHash = Quatezo_AE.Quatezo_TSC();

        if (Quatezo_WOD.Quatezo_SJE == Quatezo_ZJ.C) {
            byte[] sessionId = null;
            int sessionCipher = -1;

            // A session from Quatezo_WOD.Quatezo_VVE is offered for resumption: its ID and
            // Quatezo_SUE go into the ClientHello, and its client chain is reused, so the
            // certificate request handler is not called later.
            _session = Quatezo_WOD.Quatezo_VVE;

            if (_session != null) {
                sessionId = _session.Quatezo_UTE;
                sessionCipher = _session.Quatezo_SUE;
                _clientCertificate = _session.Quatezo_YTE;
            }

            if (sessionId != null) {
                Quatezo_UQE(System.Diagnostics.TraceEventType.Verbose, "Resuming session: ", sessionId, 0, sessionId.Length);
            }

            var allowedVersions = Quatezo_WOD.Quatezo_MLE();

            // The ClientHello offers the highest allowed version: TLS 1.1 before TLS 1.0 before
            // SSL 3.0. For example, an allowed set of TLS10 and SSL30 offers TLS 1.0. With none of
            // the three allowed, no handshake starts.
            if ((allowedVersions & Quatezo_YJ.TLS11) != 0) {
                _clientHello = new Quatezo_AJ(Quatezo_XJ.TLS11, Quatezo_WOD.Quatezo_LLE(), sessionId, sessionCipher);
            }
            else if ((allowedVersions & Quatezo_YJ.TLS10) != 0) {
                _clientHello = new Quatezo_AJ(Quatezo_XJ.TLS10, Quatezo_WOD.Quatezo_LLE(), sessionId, sessionCipher);
            }
            else if ((allowedVersions & Quatezo_YJ.SSL30) != 0) {
                _clientHello = new Quatezo_AJ(Quatezo_XJ.SSL30, Quatezo_WOD.Quatezo_LLE(), sessionId, sessionCipher);
            }
            else {
                throw new Quatezo.Net.TlsSslException(Quatezo_LJ.ProtocolVersion, "Disallowed TLS/SSL protocol version.");
            }

            SendProtocolMessage(_clientHello);

            clientHelloSent = true;
        }

        // The Negotiating event is logged before the ClientHello event, although the ClientHello
        // was already written by SendProtocolMessage.
        _owner.Quatezo_BRE(Quatezo_HI.Negotiating, Quatezo_II.A, DebugLevel.Info);

        if (clientHelloSent) {
            _owner.Quatezo_BRE(Quatezo_HI.ClientHello, Quatezo_II.B, DebugLevel.Verbose, _clientHello);
        }

        Quatezo_WRE();
    }

}
