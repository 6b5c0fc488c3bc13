namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Stamp rectangle given by its lower-left and upper-right corners, e.g. (10,10)-(210,60) is
    /// 200 by 50.
    /// </summary>
    public interface ISignatureLabelLocation
    {
        //Положення підпису область  ліва нижняя точка X
        int LeftLowX { get; set; }
        //Положення підпису область  ліва нижняя точка Y 
        int LeftLowY { get; set; }
        //Положення підпису область  права верхняя точка X 
        int RightUpperX { get; set; }
        //Положення підпису область  права верхняя точка Y 
        int RightUpperY { get; set; }
    }
}
