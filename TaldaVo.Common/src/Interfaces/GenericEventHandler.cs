namespace TaldaVo.Common.Interfaces
{
    public delegate void GenericEventHandler<TSender, TArgs>(TSender sender, TArgs e);
}
