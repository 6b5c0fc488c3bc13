namespace BrisaNex.ViewsHelpers.AdditionalClasses
{
    /// <summary>
    /// Состояние файла в операции. The hash page marks a done file Processed and a failed one
    /// Error; FileStateToTextConverter gives the hash texts to OperationSucceeded and
    /// OperationFailed, so those names share a value.
    /// </summary>
    public enum FileState
    {
        Unknown,
        Valid,
        Invalid,
        Missing,
        Working,
        Encrypted,
        EncryptedWithSign,
        Decrypted,
        DecryptedUnchecked,
        DecryptedIncorrect,
        DecryptedCorrect,
        DecryptionIncorrectPublicKey,
        NotSetOperation,
        Signed,
        SignedNotCorrect,
        SignedCrlNotDownloaded,
        CheckedSignature,
        CheckedSignatureNotCorrect,
        CheckedSignatureCrlNotDownloaded,
        OperationSucceeded,
        OperationFailed,
        OperationCompletedWithWarning,

        Processed = OperationSucceeded,
        Error = OperationFailed
    }
}
