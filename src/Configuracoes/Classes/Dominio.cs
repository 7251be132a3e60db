namespace Configuracoes.Classes.Dominio
{
    /// <summary>
    /// Active flag of the registers. The value 1 is stored in their ATIVO columns.
    /// </summary>
    public enum DomAtivoInativo
    {
        Ativo = 1,
    }

    /// <summary>
    /// Yes/no flag, stored as 1 and 0 (the late flag of the movement types, for example).
    /// </summary>
    public enum DomSimNao
    {
        Não = 0,
        Sim = 1,
    }
}
