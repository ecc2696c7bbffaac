namespace BraleFen
{
    /// <summary>
    /// Classe pour convertir les point en CM et le CM en Points
    /// </summary>
   public static class ConvertPoint
    {
        /// <summary>
        /// Fonction pour convertir le format Point en CM
        /// </summary>
        public static float PointToCm(float point)
        {
            if (point == 0)
            {
                return 0;
            }
            // Example: 56.685714 points gives 2 cm.
            return point / 28.342857F;
        }
        /// <summary>
        /// fonction pour convertir le format CM en Point
        /// </summary>
        public static float CmToPoint(float cm)
        {
            // Same factor as PointToCm, so each conversion undoes the other.
            return cm * 28.342857F;
        }
    }
}
