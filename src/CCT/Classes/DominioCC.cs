namespace CCT.Classes.DominioCC
{
    /// <summary>
    /// Where a redemption took place. The numbers are stored in the movements and in the movement
    /// types (db/vtmanager.sql), so renumbering them changes the stored meaning.
    /// </summary>
    public enum DomCCTLocalResgate
    {
        Ônibus = 1,
        Terminal = 2,
    }

    /// <summary>
    /// Kind of redemption: a normal boarding or an intercity transfer. Stored like the location.
    /// </summary>
    public enum DomCCTTipoResgate
    {
        Normal = 1,
        Integração = 2,
    }

    /// <summary>
    /// How the redemption was recorded. Stored like the location.
    /// </summary>
    public enum DomCCTRegistroResgate
    {
        Binário = 1,
    }

    /// <summary>
    /// Classification of a movement type. Stored in the movement types.
    /// </summary>
    public enum DomCCTClassificacaoTipoMov
    {
        Normal = 1,
    }
}
