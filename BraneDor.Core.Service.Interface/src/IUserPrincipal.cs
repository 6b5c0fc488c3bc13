namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Главный пользователь программы (ISystemServiceFactory.GetUserPrincipal)
    /// </summary>
    public interface IUserPrincipal
    {
    }
}
