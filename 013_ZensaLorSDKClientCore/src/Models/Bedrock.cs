/*
 * Two property classes with public setters and no logic. Every string defaults to empty except
 * DocumentType, which is nullable, and ExpiresAt is the only nullable non-string value.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    /// <summary>Prompt Bedrock przypisany do funkcji licencji.</summary>
    public class BedrockPrompt
    {
        public int PromptId { get; set; }
        public string FeatureCode { get; set; } = string.Empty;
        public string? DocumentType { get; set; }
        public string PromptName { get; set; } = string.Empty;
        public string SystemPrompt { get; set; } = string.Empty;
        public string UserPrompt { get; set; } = string.Empty;
        public int MaxTokens { get; set; }
        /// <summary>
        /// Temperature is a decimal rather than a double, so the value keeps its exact decimal
        /// digits.
        /// </summary>
        public decimal Temperature { get; set; }
        public int Version { get; set; }
        public bool IsActive { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>Poświadczenia Bedrock wydane przez serwer licencji.</summary>
    public class BedrockCredentials
    {
        public int KeyId { get; set; }
        public string Region { get; set; } = string.Empty;
        public string AccessKeyId { get; set; } = string.Empty;
        public string SecretKey { get; set; } = string.Empty;
        /// <summary>
        /// A null ExpiresAt is the only way this class can carry no expiry time.
        /// </summary>
        public DateTime? ExpiresAt { get; set; }
    }
}
