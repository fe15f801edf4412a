/*
 * Kinds of interaction one entity can have with another, from harm and fear to feeding, petting
 * and play.
 */
namespace jalbevik.creatures.entity.empathicintelligence
{
    public enum InteractionType
    {
        HurtByEntity,
        KilledByEntity,
        HurtOtherEntity,
        KilledOtherEntity,
        ScaredByEntity,
        FedByEntity,
        PetByEntity,
        PlayedWithEntity,
        AccompaniedPositiveInteraction
    }
}
