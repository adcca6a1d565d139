/*
 * Pairs a session configuration with an id taken from SessionController.SessionId at the moment
 * the object is created.
 */
using System;
using Calrora.Internal.Utility;
using JetBrains.Annotations;



namespace Calrora.Internal.Dtos
{
    [Serializable]
    public class SessionDto
    {
        public SessionConfigurationDto configuration;
        public string id = SessionController.SessionId;
    }
}
