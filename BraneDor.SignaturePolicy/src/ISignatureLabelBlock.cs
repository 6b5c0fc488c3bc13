/*
 * Holds the text template rendered as a signature label's body.
 */
namespace BraneDor.SignaturePolicy
{
    public interface ISignatureLabelBlock
    {
        //Текст 
        string Template { get; set; }
    }
}
