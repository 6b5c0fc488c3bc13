/*
 * Keeps a container count and a full indicator, both ints set to zero by the constructor; the
 * class has no other members.
 */
namespace PelleNia
{
    public class CCRLStorage 
    {
        #region Fields

        protected int m_iNumContainer;
        protected int m_bFull;
        #endregion

        #region Constructors

        public CCRLStorage()
        {
            m_iNumContainer = 0;
            m_bFull = 0;
        }

        #endregion
    }
}
