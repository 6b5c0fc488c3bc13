/*
 * Abstract layer over DocumentCore with nothing beyond an empty protected constructor.
 */
using BraneDor.Core;

namespace BraneDor.Document
{

    public abstract class OODocumentBase : DocumentCore
    {

        protected OODocumentBase()
        {

        }

    }

}
