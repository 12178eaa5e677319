/*
 * Holds a scheduled session's date and its start and end times as text, and works out from them
 * the moment the session ends and whether that moment has passed.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class Agenda
    {
        public virtual int Id { get; protected set; }
        public virtual DateTime Data { get; set; }
        public virtual string HorarioInicial { get; set; }
        public virtual string HorarioFinal { get; set; }
        public virtual string UrlLinkExterno { get; protected set; }

        public virtual bool EhWebinarExterno => !string.IsNullOrEmpty(UrlLinkExterno);

        public virtual DateTime ObterDataHorarioFinal()
        {
            // HorarioFinal is read as "HH:mm", so "18:30" gives hour 18 and minute 30. A blank
            // value gives midnight of Data. A shorter or non-numeric value makes Substring or
            // Convert throw.
            int horaFinal = !string.IsNullOrWhiteSpace(HorarioFinal) ? Convert.ToInt32(HorarioFinal.Substring(0, 2)) : 0;
            int minutosFinais = !string.IsNullOrWhiteSpace(HorarioFinal) ? Convert.ToInt32(HorarioFinal.Substring(3, 2)) : 0;

            return new DateTime(Data.Year, Data.Month, Data.Day, horaFinal, minutosFinais, 0);
        }


        /// <summary>
        /// Compares against local DateTime.Now, because ObterDataHorarioFinal builds its result
        /// from Data's calendar day with no time zone.
        /// </summary>
        public virtual bool JaTerminou() => DateTime.Now > ObterDataHorarioFinal();
    }
}
