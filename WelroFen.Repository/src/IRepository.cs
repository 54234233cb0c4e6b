namespace WelroFen.Repository
{
    public interface IRepository<TEntity>
    {
    }
}
