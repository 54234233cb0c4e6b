/*
 * SmartSales copy of the general repository base: each instance owns one Entity Framework context,
 * and changes are written only by SaveChanges.
 */
using WelroFen.DataAccess;
using System;
using System.Linq;

namespace WelroFen.Repository.SmartSales.Base
{
    public abstract class Repository<TEntity> : IDisposable, IRepository<TEntity> where TEntity : class
    {
        private WelroFenDBEntities ctx = new WelroFenDBEntities();

        public IQueryable<TEntity> GetAll() => ctx.Set<TEntity>();

        /// <summary>
        /// Filtering uses a Func, so all rows are loaded and filtered in memory.
        /// </summary>
        public IQueryable<TEntity> Get(Func<TEntity, Boolean> predicate) => GetAll().Where(predicate).AsQueryable();

        public TEntity Find(params object[] key) => ctx.Set<TEntity>().Find(key);

        /// <summary>
        /// Setting Modified attaches a detached entity and flags all its properties for update.
        /// </summary>
        public void Update(TEntity obj) => ctx.Entry(obj).State = System.Data.Entity.EntityState.Modified;

        public void SaveChanges() => ctx.SaveChanges();

        public void Add(TEntity obj) => ctx.Set<TEntity>().Add(obj);

        public void Delete(Func<TEntity, bool> predicate) => ctx.Set<TEntity>().Where(predicate).ToList().ForEach(del => ctx.Set<TEntity>().Remove(del));

        public void Dispose() => ctx.Dispose();
    }
}
