namespace Utils.Classes
{
    /// <summary>
    /// What Utilitarios.Gravar does with a row.
    /// </summary>
    public enum AcoesPagina
    {
        Adicionar,
    }
}
